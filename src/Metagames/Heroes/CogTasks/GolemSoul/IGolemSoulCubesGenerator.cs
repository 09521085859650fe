using System.Collections.Generic;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    /// <summary>
    /// Makes a figure of num cubes; GetCubes is the grid of the last Generate.
    /// </summary>
    public interface IGolemSoulCubesGenerator
    {
        IList<CubicCoords> Generate(int num);
        CubicArray GetCubes();
    }
}

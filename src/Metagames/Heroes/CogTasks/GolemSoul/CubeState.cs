namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    /// <summary>
    /// State of one grid cell. Presents and Removable are the cubes present (0 and 1 pick their
    /// colour in the debug viewer); Skip tells SetCubes to leave a cell as it is.
    /// </summary>
    public enum CubeState : byte
    {
        Presents = 0,
        Removable = 1,
        Empty,
        Skip
    }
}

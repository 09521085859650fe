namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    /// <summary>
    /// The six sides in the order of CubesData's side vectors; Invalid is no side.
    /// </summary>
    public enum CubeSide
    {
        Invalid = -1,
        Left = 0,
        Right = 1,
        Bottom = 2,
        Top = 3,
        Back = 4,
        Forward = 5
    }
}

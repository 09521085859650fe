namespace Galtenor.Engine.Metagames
{
    /// <summary>
    ///     Values for specific metagames.
    /// </summary>
    public enum MetagameKind
    {
        /// <summary>
        /// Spaceship and Heroes match the last digit of their GaltenorLevel codes, 201 and 202.
        /// </summary>
        Unknown = 0,
        Spaceship = 1,
        Heroes = 2
    }
}

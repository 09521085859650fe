namespace Galtenor.HallOfFame
{
    /// <summary>
    /// Which background sprites an achievement icon uses; values are explicit as Unity serializes them.
    /// </summary>
    public enum AchievementIconKind
    {
        Small = 0
    }
}

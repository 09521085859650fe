namespace Galtenor.Metagames.Spaceship
{
    /// <summary>
    /// Kind of pick-up; Unknown marks a free bonus slot and damage that came from no bonus.
    /// </summary>
    public enum SpaceBonusKind
    {
        Unknown = 0,
        Bomb,
        HealthKit,
    }
}

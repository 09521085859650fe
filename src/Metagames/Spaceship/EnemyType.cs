namespace Galtenor.Metagames.Spaceship
{
    /// <summary>
    /// Class of an enemy ship: sets its kill reward and its shooting sound.
    /// </summary>
    public enum EnemyType
    {
        Fighter,
        Cruiser,
        Battleship,
    }
}

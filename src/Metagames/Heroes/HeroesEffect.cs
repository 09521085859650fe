namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// The value is the prefab index in a hero's effects pool; None is outside the pool.
	/// </summary>
	public enum HeroesEffect
	{
		None = -1,
		Spawn = 0,
		Hide = 1,
		Destroy = 2,
		GolemRangeHit = 3,
		ElementalRangeHit = 4
	}
}

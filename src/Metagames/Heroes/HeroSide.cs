namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// The value indexes the per-side arrays (spawners, ability providers, caves).
	/// </summary>
	public enum HeroSide
	{
		Player = 0,
		Enemy = 1
	}
}

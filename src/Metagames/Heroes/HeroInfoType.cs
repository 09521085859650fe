namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// BattleInfo is the panel over a hero on a track, SelectInfo the one over a hero to choose.
	/// </summary>
	public enum HeroInfoType
	{
		BattleInfo,
		SelectInfo
	}
}

namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// What tracks, loot and spawners ask of the controller.
	/// </summary>
	public interface IHeroesCallbacks
	{
		HeroesLevelDefinition GetCurrentLevel();
		void OnEnemyHeroInvade(HeroesHero hero);
		void OnLootSpawn(HeroesLoot loot);
	}
}

namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// Told by an ability provider when its side captures a loot and when a timed ability ends.
	/// </summary>
	public interface HeroesAbilityDelegate
	{
		void OnOneShotAbilityCaptured(HeroSide side, HeroesLoot loot, int pathIndex, HeroesAbilityValues values);
		void OnContinuousAbilityCaptured(HeroSide side, HeroesLoot loot, float duration, HeroesAbilityValues values);
		void OnContinuousAbilityExpired(HeroSide side, LootKind lootKind, HeroesAbilityValues values);
	}
}

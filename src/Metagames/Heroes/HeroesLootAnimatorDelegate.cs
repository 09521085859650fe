using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// Told by a loot animator when an effect is done and when each animation ends.
	/// </summary>
	public interface HeroesLootAnimatorDelegate
	{
		void OnShouldRecycleEffect(ParticleSystem effect);
		void OnLootUpgradeComplete();
		void OnLootSpawningComplete();
		void OnLootRemovingComplete();
		void OnLootOwningComplete();
	}
}

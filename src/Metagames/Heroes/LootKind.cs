namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// The value is the prefab index in the loot items pool; the three treasures come first, in
	/// ascending tiers.
	/// </summary>
	public enum LootKind
	{
		TreasureSmall = 0,
		TreasureMedium = 1,
		TreasureLarge = 2,
		PowerupDamage = 3,
		PowerupEnergy = 4,
		PowerupLootPower = 5,
		PowerupCogbits = 6,
		PowerupMoveSpeed = 7
	}
}

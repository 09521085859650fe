/*
 * Holds the wave table for the Spaceship game as a Unity component: each SpaceWave lists the enemy
 * types to spawn and a spawn value per bonus kind. Waves can be typed as text in wavesTableString
 * and turned into the waves array in the editor by ticking wavesTableToWaves, which OnValidate
 * clears and then acts on. At run time GetWaveByNumber maps any wave number onto the array,
 * replaying the last repeatLastWavesNum entries past its end. GetShipTypesNums counts a wave's
 * ships per prefab slot through a type-to-slot map built lazily from enemyShipsPool.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;


namespace Galtenor.Metagames.Spaceship {
[Serializable]
public class SpaceWaveBonusParams {
	public SpaceBonusKind bonusKind;
	public int spawnProbability;
}

[Serializable]
public class SpaceWave
{
	public EnemyType[] enemyShips;
	public SpaceWaveBonusParams[] bonusesParams;
}

public class SpaceWavesManager : MonoBehaviour, IEqualityComparer<EnemyType> {
	[Header("Enemy ships")]
	public Tools.PrefabsPool enemyShipsPool;

	[TextArea]
	[Header("Text definition")]
	public string wavesTableString;
	public bool wavesTableToWaves;

	[Header("Waves")]
	public SpaceWave[] waves;

	[Header("Repeat Waves")]
	public int repeatLastWavesNum = 7;

	Dictionary<EnemyType, int> dictTypesToIndices;

	#region IEqualityComparer implementation

	/// <summary>
	/// Serves as the comparer passed to dictTypesToIndices, which hashes each EnemyType by its
	/// integer value.
	/// </summary>
	bool IEqualityComparer<EnemyType>.Equals(EnemyType x, EnemyType y)
	{
		return x == y;
	}

	int IEqualityComparer<EnemyType>.GetHashCode(EnemyType obj)
	{
		return (int)obj;
	}
	#endregion


	public int NumShipTypes
	{
		get {
			return enemyShipsPool.prefabs.Length;
		}
	}

	public int TypeToIndex(EnemyType type)
	{
		// Built only once, so later changes to enemyShipsPool.prefabs are not picked up. If two
		// prefabs share a type, the later slot wins; a type with no prefab makes the lookup throw
		// KeyNotFoundException.
		if (dictTypesToIndices == null) {
			dictTypesToIndices = new Dictionary<EnemyType, int>(NumShipTypes, this);
			int i = 0;
			foreach (var ts in enemyShipsPool.prefabs) {
				var enemy = ts.GetComponent<EnemyShip>();
				dictTypesToIndices[enemy.type] = i;
				i++;
			}
		}
		return dictTypesToIndices[type];
	}

	public int[] GetShipTypesNums(SpaceWave wave)
	{
		// Example: with 3 prefabs and ships [A, A, C], where A is in slot 0 and C in slot 2, the
		// result is [2, 0, 1].
		int[] ships = new int[NumShipTypes];
		foreach(var e in wave.enemyShips) {
			var shipIndex = TypeToIndex(e);
			ships[shipIndex]++;
		}
		return ships;
	}

	public int GetWaveIndex(int waveNumber)
	{
		var index = waveNumber;
		// Past the end, the index steps back by repeatLastWavesNum until it falls inside. With 20
		// waves and a step of 7, wave 25 maps to 18 and wave 20 to 13, so wave numbers cycle over
		// entries 13 to 19. A negative result, which happens when repeatLastWavesNum exceeds the
		// array length, is clamped to 0.
		while (index >= waves.Length) {
			index -= repeatLastWavesNum;
		}
		if (index < 0)
			index = 0;
		return index;
	}
	public SpaceWave GetWaveByNumber(int waveNumber)
	{
		return waves[GetWaveIndex(waveNumber)];
	}

	static readonly SpaceWaveBonusParams[] c_DefaultBonusesParams = new SpaceWaveBonusParams[] {
		new SpaceWaveBonusParams() { bonusKind = SpaceBonusKind.Bomb, spawnProbability = 8 },
		new SpaceWaveBonusParams() { bonusKind = SpaceBonusKind.HealthKit, spawnProbability = 8 },
	};

	#region Table parsing

	EnemyType[] ParseShips(string val)
	{
		var shipsList = new List<EnemyType>();
		foreach (char c in val) {
			// Each character is a 1-based prefab slot: '1' is slot 0 and '3' is slot 2. Any
			// character whose slot falls outside the pool throws IndexOutOfRangeException.
			var prefabIndex = (int)c - (int)'1';
			var enemy = enemyShipsPool.prefabs[prefabIndex].GetComponent<EnemyShip>();
			shipsList.Add(enemy.type);
		}
		return shipsList.ToArray();
	}

	SpaceWave ParseWave(string str)
	{
		if (string.IsNullOrEmpty(str))
			return null;

		var wave = new SpaceWave();

		// Fresh copies of the defaults, so per-wave overrides do not alter c_DefaultBonusesParams.
		var bonusTable = new Dictionary<SpaceBonusKind, SpaceWaveBonusParams>();
		foreach (var cbp in c_DefaultBonusesParams) {
			bonusTable[cbp.bonusKind] = new SpaceWaveBonusParams() { bonusKind = cbp.bonusKind, spawnProbability = cbp.spawnProbability };
		}

		// The string holds space-separated name:value tokens. For example, "w:1123 b:5" gives
		// ships from slots 0, 0, 1 and 2, sets Bomb to 5 and leaves HealthKit at 8. Tokens without
		// exactly one colon, or with another name, are skipped, and without a "w" token enemyShips
		// stays null.
		string[] parsWave = str.Split(' ');
		foreach (var par in parsWave) {
			string[] splitPart = par.Split(':');
			if (splitPart.Length == 2) {
				string name = splitPart[0];
				string value = splitPart[1];
				switch (name) {
				case "b":
					bonusTable[SpaceBonusKind.Bomb].spawnProbability = int.Parse(value);
					break;
				case "h":
					bonusTable[SpaceBonusKind.HealthKit].spawnProbability = int.Parse(value);
					break;
				case "w":
					wave.enemyShips = this.ParseShips(value);
					break;
				}
			}
		}
		wave.bonusesParams = bonusTable.Values.ToArray();

		return wave;
	}

	void ConvertTableToWaves()
	{
		List<SpaceWave> wavesList = new List<SpaceWave>(128);
		// Tabs and newlines both separate entries, so each cell of a tab-separated table becomes
		// one wave; empty cells yield null from ParseWave and are dropped.
		string[] arrOfStrings = wavesTableString.Split(new char[]{ '\t', '\n' });
		foreach(var str in arrOfStrings)
		{
			var swave = ParseWave(str);
			if (swave != null)
				wavesList.Add(swave);
		}

		waves = wavesList.ToArray();
	}

	void OnValidate()
	{
		// The flag works as an editor button: it is cleared before converting, so each tick runs
		// the conversion once.
		if (wavesTableToWaves) {
			wavesTableToWaves = false;
			ConvertTableToWaves();
		}
	}
	#endregion
}


}

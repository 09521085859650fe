/*
 * Defines the event keys of the Spaceship game and serves a fixed list of quests built from them
 * through IQuestsProvider. Every quest task pairs a label with one QuestEvent key and a number, so
 * the key string is what ties a task to its event. The list is built once, in a static array, when
 * the provider type is first used. GetAchievements returns that array as it is, and GetTag returns
 * "Spaceship", the same word that prefixes every key.
 */
using System;
using System.Collections.Generic;
using Galtenor.CommonQuests;
using Galtenor.Metagames;
using Galtenor.Metagames.Spaceship;
using Galtenor.Engine.Quests;

namespace Galtenor.Metagames.Spaceship.Quests {
/// <summary>
/// Keys are static readonly strings, not const, so code compiled against this class reads the
/// current values at run time rather than copies fixed at its own build. Field names and stored
/// text differ in places, so match on the values.
/// </summary>
public static class QuestEvent {

	public static readonly string LooseFirstWave = "Spaceship.LooseFirstWave";
	public static readonly string FireLaserDrones = "Spaceship.FireLaserDrones";
	public static readonly string FirePewPew = "Spaceship.FirePewPew";
	public static readonly string FireFireStorm = "Spaceship.FireFireStorm";
	public static readonly string Play30Minutes = "Spaceship.Play30Minutes";
	public static readonly string DestroyOneShip = "Spaceship.DestroyOneShip";
	/// <summary>
	/// The stored key ends in "10Min" while the field and its quest speak of 10 waves; the string
	/// is what any comparison sees.
	/// </summary>
	public static readonly string NotLoosingArmor10Waves = "Spaceship.NotLoosingArmor10Min";
	/// <summary>
	/// The stored text is spelled "FirestormFullScore" here and "Laserdrones" on the next field, so
	/// it differs in case from the field names.
	/// </summary>
	public static readonly string FireStormFullScore = "Spaceship.FirestormFullScore";
	public static readonly string LaserDrones12MatchesSeq = "Spaceship.Laserdrones12MatchesSeq";
	public static readonly string KillOneShipWith3Weapons = "Spaceship.KillOneShipWith3Weapons";
	public static readonly string See7Drones = "Spaceship.See7Drones";
	public static readonly string See8Creatures = "Spaceship.See8Creatures";
	public static readonly string FirestormOnly5Waves = "Spaceship.FirestormOnly5Waves";
	public static readonly string MiaSpeechAboutLaserDrones = "Spaceship.MiaSpeechAboutLaserDrones";
	public static readonly string MiaSpeechAboutPewPew = "Spaceship.MiaSpeechAboutPewPew";
	public static readonly string MiaSpeechAboutFireStorm = "Spaceship.MiaSpeechAboutFireStorm";
	public static readonly string FiveWavesCompletedWithZeroShields = "Spaceship.FiveWavesCompletedWithZeroShields";
	public static readonly string BuyUpgradeWeaponLaserDrones = "Spaceship.BuyUpgradeWeaponLaserDrones";
	public static readonly string BuyUpgradeWeaponPewPew = "Spaceship.BuyUpgradeWeaponPewPew";
	public static readonly string BuyUpgradeWeaponFireStorm = "Spaceship.BuyUpgradeWeaponFireStorm";
	public static readonly string BuyUpgradeDefenceShield = "Spaceship.BuyUpgradeDefenceShield";
	public static readonly string BuyUpgradeDefenceArmor = "Spaceship.BuyUpgradeDefenceArmor";
	/// <summary>
	/// The stored text says "KillEnemy" where the field name says "KillShip".
	/// </summary>
	public static readonly string KillShipWithBonusBomb = "Spaceship.KillEnemyWithBonusBomb";
	public static readonly string EnterStardust = "Spaceship.EnterStardust";
	/// <summary>
	/// Keys ending in "_Breaking" appear only in the BreakableQuest at the end of the list,
	/// together with EnterStardust, which opens that quest's task sequence.
	/// </summary>
	public static readonly string KillFirstWave_Breaking = "Spaceship.KillFirstWave_Breaking";
	public static readonly string ExitToPrinoza_Breaking = "Spaceship.ExitToPrinoza_Breaking";
	public static readonly string DieAtThirdWave_Breaking = "Spaceship.DieAtThirdWave_Breaking";
	public static readonly string FinishOffSecondWaveWithBomb_Breaking = "Spaceship.FinishOffSecondWaveWithBomb_Breaking";
}

/// <summary>
/// Holds no state apart from the shared static quest array, so any number of instances give the
/// same quests.
/// </summary>
public class SpaceshipQuestsProvider : IQuestsProvider
{
	/// <summary>
	/// Seventeen entries: sixteen SimpleQuest objects and one BreakableQuest whose five tasks are
	/// marked QuestSequencing.Sequential. Task numbers are 500 for DestroyOneShip, 100 for
	/// KillShipWithBonusBomb, 9 for each upgrade key and 1 elsewhere. The five BuyUpgrade keys feed
	/// two quests with identical task lists, one marked AnyTaskCompletesQuest and the other
	/// NotImportant, so one key appears in both. QuestEvent's static fields are initialized on
	/// first access, so the keys are set before this array reads them.
	/// </summary>
	static readonly IQuest[] s_AchievementsLists = new IQuest[] {
		new SimpleQuest("Lose on the first wave", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Lose on the first wave", QuestEvent.LooseFirstWave, 1)
		}),
		new SimpleQuest("Use all weapons at least once", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("FireLaserDrones", QuestEvent.FireLaserDrones, 1),
			new SimpleQuestTask("FirePewPew", QuestEvent.FirePewPew, 1),
			new SimpleQuestTask("FireFireStorm", QuestEvent.FireFireStorm, 1)
		}),
		new SimpleQuest("Play Stardust 30 minutes in a row", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Play Stardust 30 minutes", QuestEvent.Play30Minutes, 1)
		}),
		new SimpleQuest("Destroy 500 ships", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Destroy 500 ships", QuestEvent.DestroyOneShip, 500)
		}),
		new SimpleQuest("10 waves without losing armor", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("10 waves without losing armor", QuestEvent.NotLoosingArmor10Waves, 1)
		}),
		new SimpleQuest("Run Firestorm with maximum efficiency", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Run Firestorm with maximum efficiency", QuestEvent.FireStormFullScore, 1)
		}),
		new SimpleQuest("Select 12 times in a row the right laser drone", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Select 12 times in a row the right laser drone", QuestEvent.LaserDrones12MatchesSeq, 1)
		}),
		new SimpleQuest("Use 3 different weapons to destroy one ship", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Use 3 different weapons to destroy one ship", QuestEvent.KillOneShipWith3Weapons, 1)
		}),
		new SimpleQuest("See 7 drone while using a laser drones weapon", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("See 7 drone while using a laser drones weapon", QuestEvent.See7Drones, 1)
		}),
		new SimpleQuest("See 8 monsters at the same time in the Pew-Pew", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("See 8 monsters at the same time in the Pew-Pew", QuestEvent.See8Creatures, 1)
		}),
		new SimpleQuest("Complete 5 waves only with Firestorm", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Complete 5 waves only with Firestorm", QuestEvent.FirestormOnly5Waves, 1)
		}),
		new SimpleQuest("Listen MIA's speech about every weapon in Stardust", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("About LaserDrones", QuestEvent.MiaSpeechAboutLaserDrones, 1),
			new SimpleQuestTask("About PewPew", QuestEvent.MiaSpeechAboutPewPew, 1),
			new SimpleQuestTask("About Firestorm", QuestEvent.MiaSpeechAboutFireStorm, 1)
		}),
		new SimpleQuest("Complete 5 waves in a row with zero shield at the end of each wave", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Complete 5 waves in a row with zero shield", QuestEvent.FiveWavesCompletedWithZeroShields, 1)
		}),
		new SimpleQuest("Buy all upgrades of any one type", QuestSequencing.AnyTaskCompletesQuest, new IQuestTask[] {
			new SimpleQuestTask("Buy all LaserDrones upgrades", QuestEvent.BuyUpgradeWeaponLaserDrones, 9),
			new SimpleQuestTask("Buy all PewPew upgrades", QuestEvent.BuyUpgradeWeaponPewPew, 9),
			new SimpleQuestTask("Buy all FireStorm upgrades", QuestEvent.BuyUpgradeWeaponFireStorm, 9),
			new SimpleQuestTask("Buy all Armor upgrades", QuestEvent.BuyUpgradeDefenceArmor, 9),
			new SimpleQuestTask("Buy all Shield upgrades", QuestEvent.BuyUpgradeDefenceShield, 9)
		}),
		new SimpleQuest("Buy all upgrades in the Stardust", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Buy all LaserDrones upgrades", QuestEvent.BuyUpgradeWeaponLaserDrones, 9),
			new SimpleQuestTask("Buy all PewPew upgrades", QuestEvent.BuyUpgradeWeaponPewPew, 9),
			new SimpleQuestTask("Buy all FireStorm upgrades", QuestEvent.BuyUpgradeWeaponFireStorm, 9),
			new SimpleQuestTask("Buy all Armor upgrades", QuestEvent.BuyUpgradeDefenceArmor, 9),
			new SimpleQuestTask("Buy all Shield upgrades", QuestEvent.BuyUpgradeDefenceShield, 9)
		}),
		new SimpleQuest("Finish off 100 enemies with a Bomb", QuestSequencing.NotImportant, new IQuestTask[] {
			new SimpleQuestTask("Kill enemy ship with bomb", QuestEvent.KillShipWithBonusBomb, 100)
		}),
		new BreakableQuest("Strange instruction quest", QuestSequencing.Sequential, new IQuestTask[] {
			new SimpleQuestTask("Enter Stardust", QuestEvent.EnterStardust, 1),
			new SimpleQuestTask("Kill first wave", QuestEvent.KillFirstWave_Breaking, 1),
			new SimpleQuestTask("Exit to Prinoza", QuestEvent.ExitToPrinoza_Breaking, 1),
			new SimpleQuestTask("Die at third wave", QuestEvent.DieAtThirdWave_Breaking, 1),
			new SimpleQuestTask("Finish off second wave with Bomb", QuestEvent.FinishOffSecondWaveWithBomb_Breaking, 1)
		})
	};


	#region IQuestsProvider implementation

	public string GetTag()
	{
		// Same word as the "Spaceship." prefix of every QuestEvent key.
		return "Spaceship";
	}

	public IEnumerable<IQuest> GetAchievements()
	{
		// Returns the static array itself, not a copy; a caller that casts it back to IQuest[] and
		// edits it changes what every later call and every instance sees.
		return s_AchievementsLists;
	}

	public IEnumerable<IQuest> GetMicroMissions()
	{
		throw new NotImplementedException();
	}
	#endregion
}
}

/*
 * Decides, for the mode set in behavior, what the spaceship game does after a player death, a
 * destroyed wave or a finished cog task, and which cog task runs next. In WeaponsCooldown mode it
 * keeps one counter per weapon button and reports cooldown fractions to the weapon selector
 * through UpdateCooldowns. In EachTaskThenFree2Play mode three task kinds each get timeForEachTask
 * seconds, after which play continues until timeForFreePlay seconds bring GameOver. Init must run
 * first, since it stores the SpaceshipController and, in cooldown mode, builds the counter arrays.
 * free2playTimer is shared state: Update advances it each frame, and RunMetagame and
 * FinishCurrentTask reset it.
 */
using UnityEngine;
using System.Collections.Generic;
using Galtenor.Tools;
using Galtenor.Engine;
using UnityEngine.UI;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship
{
public class SpaceshipResearchScenario : MonoBehaviour
{
    public enum ResearchBehaviour
    {
        Disabled,
		WeaponsCooldown,
		EachTaskThenFree2Play
	}

	public enum CogtaskFinishedAction
	{
		ContinueCogtask,
		ShowWeaponsSelection,
		GameOver
	}

	public enum DiedAction
	{
		RestoreHealth,
		Respawn,
		GameOver
	}

	public enum WaveDestroyedAction
	{
		SpawnNextWave,
		Victory
	}

	public enum WavesBehavior
	{
		Sequential,
		Random,
		AlwaysStartFromBegining
	}

	[Header("Research Behaviour")]
	public ResearchBehaviour behavior = ResearchBehaviour.EachTaskThenFree2Play;

	[Header("Waves Behavior")]
	public WavesBehavior wavesBehavior = WavesBehavior.AlwaysStartFromBegining;

	[Header("Each Task Then Free2Play")]
	public float timeForEachTask = 300f;
	public float timeForFreePlay = 900f;
	public bool predefinedSequence = false;
	public CogTaskKind[] sequence = new CogTaskKind[] { CogTaskKind.LaserDrones, CogTaskKind.FireStorm, CogTaskKind.PewPew };

	[Header("Weapons Cooldown")]
	[Tooltip("How many sessions can be played before weapon is blocked")]
	public int numSessionsToBlock = 5;
	[Tooltip("How many sessions of another cogtask should be played to unblock weapon")]
	public int numSessionsToUnblock = 3;


	/// <summary>
	/// Maps each weapon button's task kind to its slot in weaponsCooldowns; a slot at or below zero
	/// counts consecutive uses as negatives, and a positive slot counts sessions left before the
	/// cooldown clears.
	/// </summary>
	private Dictionary<CogTaskKind, int> weaponsIndices;
	private int[] weaponsCooldowns;
	private HashSet<CogTaskKind> tasks;
	private float free2playTimer;
	private int tasksLeft;
	private CogTaskKind lastTaskKind = CogTaskKind.Unknown;
	private bool free2playStarted = false;

	private SpaceshipController spaceship;

	public void Init(SpaceshipController spaceship)
	{
		this.spaceship = spaceship;

		if (behavior == ResearchBehaviour.WeaponsCooldown)
		{
			int index = 0;

			weaponsIndices = new Dictionary<CogTaskKind, int>();

			foreach (var w in spaceship.weaponSelector.buttons)
			{
				// Dictionary.Add throws if two buttons share a task kind, so each kind may appear
				// only once among the buttons.
				weaponsIndices.Add(w.cogTaskKind, index);
				index++;
			}

			weaponsCooldowns = new int[weaponsIndices.Count];
		}
	}

	public DiedAction OnPlayerDied()
	{
		switch (behavior)
		{
			case ResearchBehaviour.WeaponsCooldown:
				return DiedAction.Respawn;

			case ResearchBehaviour.EachTaskThenFree2Play:
				{
					if (tasksLeft > 0)
					{
						return DiedAction.RestoreHealth;
					}

					return DiedAction.Respawn;
				}

			case ResearchBehaviour.Disabled:
				default:
				return DiedAction.GameOver;
		}
	}

	/// <summary>
	/// Every mode returns SpawnNextWave, so Victory never comes from here.
	/// </summary>
	public WaveDestroyedAction OnWaveDestroy()
	{
		switch (behavior)
		{
			case ResearchBehaviour.WeaponsCooldown:
				return WaveDestroyedAction.SpawnNextWave;

			case ResearchBehaviour.EachTaskThenFree2Play:
				return WaveDestroyedAction.SpawnNextWave;

			case ResearchBehaviour.Disabled:
			default:
				return WaveDestroyedAction.SpawnNextWave;
		}
	}

	void Update()
	{
		switch (behavior)
		{
			case ResearchBehaviour.EachTaskThenFree2Play:
				UpdateFree2Play();
				break;
		}
	}

	void UpdateFree2Play()
	{
		free2playTimer += Time.deltaTime;
	}

	public void RunMetagame()
	{
		if (behavior == ResearchBehaviour.WeaponsCooldown)
		{
			for (int i = 0; i < weaponsCooldowns.Length; i++)
			{
				weaponsCooldowns[i] = 0;
			}

		}

		// The free2playStarted flag makes this setup run once per component, so later calls keep
		// task progress and the timer.
		if (behavior == ResearchBehaviour.EachTaskThenFree2Play
			&& !free2playStarted)
		{
			free2playStarted = true;
			tasks = new HashSet<CogTaskKind> { CogTaskKind.FireStorm, CogTaskKind.PewPew, CogTaskKind.LaserDrones };
			tasksLeft = tasks.Count;
			lastTaskKind = CogTaskKind.Unknown;

			free2playTimer = 0f;
		}
	}

	/// <summary>
	/// Ends the running task: restarts the timer for the next one and drops its kind from the set
	/// that random picks draw from.
	/// </summary>
	void FinishCurrentTask()
	{
		free2playTimer = 0f;
		tasksLeft--;
		tasks.Remove(lastTaskKind);

		Debug.LogFormat("FinishCurrentTask() : tasksLeft={0} tasks.Count={1} lastTaskKind={2}", tasksLeft, tasks.Count, lastTaskKind.ToString());
	}

	// returns should to show weapon selection after cogtask finished
	public bool ShouldShowWeaponSelection()
	{
		if (behavior == ResearchBehaviour.EachTaskThenFree2Play)
		{
			if (tasksLeft <= 0)
			{
				return true;
			}

			if (free2playTimer > timeForEachTask)
			{
				FinishCurrentTask();

				if (tasksLeft <= 0)
				{
					return true;
				}
			}
			else
			{
				// Within the time budget an already chosen task is started again; only while
				// lastTaskKind is still Unknown does the call fall through to pick one.
				if (lastTaskKind != CogTaskKind.Unknown)
				{
					spaceship.RunCogTask(lastTaskKind);

					return false;
				}
			}

			CogTaskKind nextTaskKind;

			if (predefinedSequence)
			{
				int index = 0;
				 
				int lastIndex = -1;

				foreach (var ts in sequence)
				{
					if (ts == lastTaskKind)
					{
						lastIndex = index;
						break;
					}

					index++;
				}
				// If lastTaskKind is not in the sequence, lastIndex stays -1 and becomes 0, so the
				// first entry is picked; after the final entry a remaining kind is picked at random.
				lastIndex++;

				nextTaskKind = lastIndex < sequence.Length ? sequence[lastIndex] : RandomPicker<CogTaskKind>.PickRandomElement(tasks, tk => true);

				Debug.Log("predefinedSequence nextTaskKind = " + nextTaskKind.ToString());
			}
			else
			{
				nextTaskKind = RandomPicker<CogTaskKind>.PickRandomElement(tasks, tk => true);
			}

			lastTaskKind = nextTaskKind;

			spaceship.RunCogTask(nextTaskKind);

			return false;
		}


		return true;
	}

	// returns true if can leave cogtask;
	public bool CanLeaveCogtask()
	{
		if (behavior == ResearchBehaviour.EachTaskThenFree2Play)
		{
			if (tasksLeft <= 0)
			{
				return true;
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Example with numSessionsToBlock 5 and numSessionsToUnblock 3: finishing the same weapon's
	/// task five times takes its counter 0, -1 ... -5, which sets it to 3 and returns
	/// ShowWeaponsSelection. Each later session of another kind lowers it to 2, 1, 0, while any
	/// other weapon's negative counter is reset to 0.
	/// </summary>
	public CogtaskFinishedAction OnCogTaskFinished(CogTaskKind kind, double score)
	{
		if (behavior == ResearchBehaviour.WeaponsCooldown)
		{
			bool withWeaponSelection = false;

			foreach (var windex in weaponsIndices)
			{
				int cooldown = weaponsCooldowns[windex.Value];

				if (windex.Key == kind)
				{
					cooldown--;

					if (cooldown <= -numSessionsToBlock)
					{
						cooldown = numSessionsToUnblock;
						withWeaponSelection = true;
					}
				}
				else
				{
					if (cooldown > 0)
					{
						cooldown--;

						if (cooldown <= 0)
						{
							cooldown = 0;
						}
					}
					else
					{
						if (cooldown < 0)
						{
							cooldown = 0;
						}
					}
				}

				weaponsCooldowns[windex.Value] = cooldown;

			}

			if (withWeaponSelection)
			{
				return CogtaskFinishedAction.ShowWeaponsSelection;
			}
		}

		// While tasks remain, ShowWeaponsSelection signals that the current task's time is up;
		// after the last task, GameOver comes once timeForFreePlay seconds have passed since the
		// timer was last reset.
		if (behavior == ResearchBehaviour.EachTaskThenFree2Play)
		{
			if (tasksLeft > 0)
			{
				if (free2playTimer > timeForEachTask)
				{
					return CogtaskFinishedAction.ShowWeaponsSelection;
				}

				return CogtaskFinishedAction.ContinueCogtask;
			}

			if (free2playTimer > timeForFreePlay)
			{
				return CogtaskFinishedAction.GameOver;
			}

			return CogtaskFinishedAction.ContinueCogtask;
		}

		return CogtaskFinishedAction.ContinueCogtask;
	}

	public void UpdateCooldowns()
	{
		if (behavior != ResearchBehaviour.WeaponsCooldown)
		{
			return;
		}

		foreach (var windex in weaponsIndices)
		{
			int cooldown = weaponsCooldowns[windex.Value];

			if (cooldown > 0)
			{
				// Positive counters are passed as a fraction of numSessionsToUnblock, so 2 of 3
				// gives 0.667; -1 is passed for weapons with no cooldown left.
				spaceship.weaponSelector.SetButtonCooldown(windex.Key, (float)cooldown / (float)numSessionsToUnblock);
			}
			else
			{
				spaceship.weaponSelector.SetButtonCooldown(windex.Key, -1f);
			}
		}
	}
}
}

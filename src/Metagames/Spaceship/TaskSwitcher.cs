/*
 * Cycles through the Tasks array in a loop. It spawns enemies with itself as their fire target,
 * and when spawning completes it shows the weapon at the current task's index, beginning that task
 * once the weapon is shown. On task completion it advances the index, wrapping to 0, then hides
 * the weapon and spawns again. Tasks and Weapons share one index, so Weapons needs at least as
 * many entries as Tasks. As IFireTarget it supplies a target transform attached to the main camera
 * and logs damage and clicks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Engine.Input;
using Galtenor.Engine.Tutorials;
using System.Linq;
using Galtenor.Metagames.Spaceship.CogTasks.Drones;
using Galtenor.Metagames.Spaceship.CogTasks.PewPew;
using Galtenor.Tools;
using Galtenor.Engine.Audio;

namespace Galtenor.Metagames.Spaceship
{
public class TaskSwitcher : MonoBehaviour, IFireTarget
{
	public EnemySpawner Enemies;
	public SpaceshipAudioController AudioController;
	public Metagames.Spaceship.CogTasks.BaseSpaceshipTask[] Tasks;
	public BaseWeapon[] Weapons;
	private int CurrentTask = 0;
	private BaseWeapon currentWeapon;
	private Transform target;
	// Use this for initialization
	void Start()
	{
		Enemies.SpawnComplete += StartTask;
		foreach (var t in Tasks)
		{
			t.Complete += OnTaskComplete;
			t.OnTutorial += OnTaskTutorial;
			t.OnAudio += OnTaskAudio;
		}
		target = new GameObject("Target").transform;
		target.SetParent(Camera.main.transform);
		// Placed in camera-local space, 2 units below and 1 unit in front of the camera, so it
		// moves with the camera.
		target.localPosition = Vector3.down * 2 + Vector3.forward;
		SpawnEnemies();
	}

	private void OnTaskTutorial(TutorialEvent e)
	{
		(e as SpaceshipTutorial).OnStepComplete();
	}

	private void OnTaskAudio(AudioEvent e)
	{
		SpaceshipAudio audio = e as SpaceshipAudio;
		if(audio.Track is SoundTrack){
			AudioController.PlaySound(audio);
		}
	}

	void SpawnEnemies()
	{
		Enemies.Spawn(new[] { 1, 1, 1 }, this);
	}

	void StartTask()
	{
		bool collidersEnabled = true;
		var MomentaryTasks = new HashSet<Type>
		{
			typeof(DroneTask),
			typeof(PewPewTask)
			};
		var taskType = Tasks[CurrentTask].GetType();
		// Exact type match: colliders are off for DroneTask and PewPewTask and on for every other
		// task type, subclasses of those two included.
		collidersEnabled = !MomentaryTasks.Contains(taskType);
		foreach (var enemy in Enemies.Enemies)
		{
			enemy.Collider.enabled = collidersEnabled;
		}
		currentWeapon = Weapons[CurrentTask];
		currentWeapon.Show(OnWeaponShown);
	}

	void OnWeaponShown()
	{
		Tasks[CurrentTask].BeginTask(Enemies.Enemies, currentWeapon);
	}

	void OnTaskComplete()
	{
		CurrentTask++;
		if (CurrentTask >= Tasks.Length)
			CurrentTask = 0;
		currentWeapon.Hide(SpawnEnemies);
	}

	public Transform GetTarget()
	{
		return target;
	}

	public void DealDamage(int damage)
	{
		Debug.Log("Damage = " + damage);
	}

	public void DealEnemyFire(EnemyDesc ship)
	{

	}

	public void Clicked(EnemyDesc ship)
	{
		Debug.Log("Clicked = " + ship.Transform.name);
	}

	public void OverEnemy(EnemyDesc ship)
	{
	}

	public void OutEnemy(EnemyDesc ship)
	{
	}
}
}

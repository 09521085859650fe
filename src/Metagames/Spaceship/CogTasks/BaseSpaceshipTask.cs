/*
 * Base class for spaceship CogTasks. It extends the engine task with the enemy collection the task
 * works against. It also relays damage, selection-clearing and tutorial-start notices to
 * subscribers through events. Each raise method checks for null, so it does nothing when nobody
 * listens.
 */
using Galtenor.Engine.CogTasks;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship.CogTasks {
  
  public abstract class BaseSpaceshipTask : BaseTask {
    public event Action<Engine.Events.Event> OnDamage;
    public event Action<ClearSelectionEvent> OnClearSelection;
    public event Action<TutorialStartedEvent> OnTutorialStarted;

    public Text TaskTimeTF;
    protected EnemyCollection Enemies;

    public bool IsTaskTimerEnabled { get { return false; } }

    /// <summary>
    /// Runs the base BeginTask first and then stores the enemies.
    /// </summary>
    public virtual void BeginTask(EnemyCollection enemies, BaseWeapon weapon) {
      BeginTask();
      this.Enemies = enemies;
    }

    public virtual void DealDamage(Engine.Events.Event evt) {
      if (OnDamage != null)
        OnDamage(evt);
    }

    public virtual void ClearSelection() {
      if (OnClearSelection != null)
        OnClearSelection(new ClearSelectionEvent());
    }

    public void TutorialStarted() {
      if (OnTutorialStarted != null)
        OnTutorialStarted(new TutorialStartedEvent());
    }

    protected void UpdateTaskTime(float time) {
      if (TaskTimeTF == null)
        return;

      // Shows only minutes and seconds: 125 s gives "02:05". TimeSpan.Minutes drops whole hours,
      // so 3725 s also gives "02:05".
      var timePassed = TimeSpan.FromSeconds(time);
      TaskTimeTF.text = String.Format("{0:D2}:{1:D2}", timePassed.Minutes, timePassed.Seconds);
    }
  }
}

/*
 * Runs one trial of a polygon-matching task. A target figure is shown and spun once, then a row of
 * candidate figures appears, and the player must click the one carrying the same symbols. Update
 * drives a state machine through Spawn, TargetFirstTurn, StimuliFirstTurns, StimuliShrink and
 * DestroyTarget; each SetState resets the shared timer that the update methods advance. The score
 * starts at 1, decays linearly during the shrink phase and drops to 0 on a wrong click or a
 * timeout. Figures come from a pool and are returned to it in EndTask.
 */
using UnityEngine;
using DG.Tweening;
using System;
using System.Diagnostics;

using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Tools;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{
  public class PolygonsTask: BaseHeroTask
  {
    /// <summary>
    /// Cast to int and used as the pool prefab index in CreateStimulus, so the member order must
    /// match the pool's prefabs.
    /// </summary>
    public enum FigureType
    {
      Tetrahedron,
      Pyramid,
      Cube,
      Hexahedron
    }

    [Header("Diff Params")]
    public int diffLevel = 1;

    public float stimuliRotationSpeed = 0.25f;

    public int rotationRangeIndex = 0;

    [Space(10)]
    public bool changeDirection = false;
    public bool sameDirection = false;

    [Header("Timings")]
    public float spawnTargetTime = 1f;
    public float spawnStimuliDelay = 0.5f;

    public float destroyTargetTime = 1f;

    public float showTargetTime = 5f;
    public float showStimuliTime = 20f;

    [Header("Factors")]
    public float stimuliStep = 1.5f;

    [Header("References")]
    public Difficulties difficulties;

    public PrefabsPool stimuliPool;

    public Transform targetCont;

    public ColorsProvider colorsProvider;

    public TutorialHighlight tutorialHighlight;

    public AudioSpeaker speaker;

    [Header("Particles")]
    public ParticleSystem spawnFx;
    public ParticleSystem selectFx;
    public ParticleSystem destroyFx;
    public ParticleSystem destroyBadFx;

    [Header("Tutorial Hints")]
    public TutorialHintContainer tapToContinueHint;
    public TutorialHintContainer selectFigureHint;

    /// <summary>
    /// Seconds since the last SetState. Every update method reads and advances it.
    /// </summary>
    private float timer;
    private TaskState state = TaskState.Idle;

    /// <summary>
    /// Index, into both currentSymbols and currentStimuli, of the candidate whose symbols the
    /// target copies.
    /// </summary>
    private int targetIndex = 0;
    private int[][] currentSymbols;
    private PolygonsStimulus targetStimulus;

    private PolygonsStimulus[] currentStimuli;

    private TimingDistributor spawnTimings = new TimingDistributor(16);
    private float stimuliFirstTurnsTime;
    private float stimuliShrinkTime;

    private float score;

    private int direction;

    private FigureType figureType;
    private int numSymbols;
    private int numStimuli;
    private Vector2 stimuliRotationRange;

    private void SetState(TaskState state)
    {
      timer = 0;
      this.state = state;
    }

    #region BaseHeroTask implementation

    public override void SetupDifficulties(ParamsVector taskParams)
    {
      base.SetupDifficulties(taskParams);

      diffLevel = taskParams.GetAsFloorToInt(KnownParams.Polygons.DiffLevel);
      rotationRangeIndex = taskParams.GetAsFloorToInt(KnownParams.Polygons.RotationRange);
      // Any nonzero floored value turns direction changes on.
      changeDirection = Convert.ToBoolean(taskParams.GetAsFloorToInt(KnownParams.Polygons.ChangeDirection));
    }

    public override void BeginTask()
    {
      base.BeginTask();

      score = 1f;

      // diffLevel is 1-based, so level 1 reads entry 0.
      Difficulties.DifficultyLevel diffParams = difficulties.DifficultyLevels[diffLevel - 1];

      stimuliRotationRange = difficulties.RotationRanges[rotationRangeIndex];

      figureType = diffParams.figureType;
      numSymbols = diffParams.numSymbols;
      numStimuli = diffParams.numStimuli;

      currentSymbols = PolygonsPresets.GetRandomSymbols(figureType, numSymbols, numStimuli);

      // The integer overload excludes the upper bound, so this always picks a valid candidate
      // index.
      targetIndex = UnityEngine.Random.Range(0, numStimuli);

      Spawn();
    }

    public override void EndTask(bool wasTerminated)
    {
      // Switching to Idle first stops Update from advancing any phase while the figures are being
      // recycled.
      SetState(TaskState.Idle);

      RecycleStimulus(targetStimulus);

      foreach(PolygonsStimulus stimulus in currentStimuli)
      {
        RecycleStimulus(stimulus);
      }

      base.EndTask(wasTerminated);
    }

    public override void TerminateTask()
    {
      base.TerminateTask();
      EndTask(true);
    }

    public override double GetScore()
    {
      // Clamped to the range 0 to 1 before it is reported.
      return Convert.ToDouble(Mathf.Clamp01(score));
    }

    public override Vector3 GetFinalPosition()
    {
      // Reports the position of the matching candidate, not of the target copy.
      return currentStimuli[targetIndex].transform.position;
    }
    #endregion

    protected override void Update()
    {
      base.Update();

      switch (state)
      {
        case TaskState.Spawn:
          UpdateSpawn();
          break;

        case TaskState.TargetFirstTurn:
          UpdateTargetFirstTurn();
          break;

        case TaskState.StimuliFirstTurns:
          UpdateStimuliFirstTurns();
          break;

        case TaskState.StimuliShrink:
          UpdateStimuliShrink();
          break;

        case TaskState.DestroyTarget:
          UpdateDestroyTarget();
          break;
      }

    }

    #region update methods

    private void UpdateSpawn()
    {
      timer += Time.deltaTime;
      // The target grows from zero to full scale over spawnTargetTime.
      float t = Mathf.Clamp01(timer / spawnTargetTime);

      targetStimulus.Scale(t);

      if (timer >= spawnTargetTime)
      {
        spawnFx.Stop();
        StartTargetRotation();
      }
    }

    private void UpdateTargetFirstTurn()
    {
      timer += Time.deltaTime;

      // Candidates stay at zero scale until spawnStimuliDelay has passed. After that, each one
      // follows its own progress value from spawnTimings.
      if (timer >= spawnStimuliDelay)
      {
        for(int i = 0; i < numStimuli; i++)
        {
          PolygonsStimulus stimulus = currentStimuli[i];
          float t = spawnTimings.ProgressFor(i, timer - spawnStimuliDelay);
          stimulus.Scale(t);

          // The isPlaying check starts the idle effect and the sound once per candidate, on its
          // first frame above zero scale.
          if (t > 0 && !stimulus.fxIdle.isPlaying)
          {
            stimulus.fxIdle.Play();
            PlayAudio("constellation_memory_first_spheres");
          }

        }
      }

      // showTargetTime is also the length of one target turn, so selection starts as that turn
      // ends.
      if (timer >= showTargetTime)
      {
        StartStimuliSelection();
      }
    }

    private void UpdateStimuliFirstTurns()
    {
      timer += Time.deltaTime;
     
      if (timer >= stimuliFirstTurnsTime)
      {
        SetState(TaskState.StimuliShrink);

        // The shrink phase gets whatever remains of showStimuliTime: with the defaults and 4
        // candidates, 20 - 12 leaves 8 seconds. If the first turns use up the whole time, the
        // shrink ends on its first frame.
        stimuliShrinkTime = showStimuliTime - stimuliFirstTurnsTime;
      }

    }

    private void UpdateStimuliShrink()
    {
      float halfTime = stimuliShrinkTime / 2f;

      timer += Time.deltaTime;
      // Candidates keep full size for the first half of the shrink phase, then shrink linearly to
      // zero. With 8 seconds, they are at half size after 6 seconds.
      if (timer >= halfTime)
      {
        float t = Mathf.Clamp01((timer - halfTime) / halfTime);
        foreach(PolygonsStimulus stimulus in currentStimuli)
        {
          stimulus.Scale(1f - t);
        }
      }

      // The score falls linearly from 1 to 0 across this phase, giving 0.25 at 6 of 8 seconds.
      // Before this phase it stays at 1.
      score = 1f - timer / stimuliShrinkTime;

      if (timer >= stimuliShrinkTime)
      {
        // A timeout counts as a wrong answer and scores 0.
        TrialTerminate();

        score = 0f;
        DestroyTarget();
      }
    }

    private void UpdateDestroyTarget()
    {
      timer += Time.deltaTime;
      float t = Mathf.Clamp01(timer / destroyTargetTime);
      // Only the target copy shrinks here; DestroyTarget started separate scale coroutines for the
      // non-matching candidates.
      targetStimulus.Scale(1f - t);

      if (timer >= destroyTargetTime)
      {
        selectFx.Stop();
        destroyFx.Stop();
        destroyBadFx.Stop();
        EndTaskNormally();
      }        
    }

    #endregion

    /// <summary>
    /// Calls to this method are removed outside UNITY_EDITOR builds. Pressing the backquote key
    /// submits the matching candidate as the answer.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void UpdateSelectDebug()
    {
      if (Input.GetKeyDown(KeyCode.BackQuote))
      {
        for(int i = 0; i < numStimuli; i++)
        {
          if (i == targetIndex)
          {
            OnStimulusSelected(currentStimuli[i]);
            break;
          }
        }
      }
    }

    private void Spawn()
    {
      SetState(TaskState.Spawn);
      
      // The target is a non-interactable copy of the matching candidate's symbols, parented under
      // targetCont.
      targetStimulus = CreateStimulus(currentSymbols[targetIndex], targetCont, false);
      targetStimulus.PlayEffects();

      // Centres the row on the origin: 4 candidates with a step of 1.5 give halfLength 2.25 and x
      // positions -2.25, -0.75, 0.75 and 2.25.
      float halfLength = (numStimuli - 1) * stimuliStep / 2f;

      currentStimuli = new PolygonsStimulus[numStimuli];

      for (int i = 0; i < numStimuli; i++)
      {
        PolygonsStimulus stimulus = CreateStimulus(currentSymbols[i]); 
        stimulus.transform.localPosition = Vector3.right * (i * stimuliStep - halfLength);
        // Adds a random tilt about the forward axis, in degrees, drawn from the difficulty's
        // rotation range.
        stimulus.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(stimuliRotationRange.x, stimuliRotationRange.y));

        stimulus.Select += OnStimulusSelected;

        currentStimuli[i] = stimulus;

        // With sameDirection, every candidate uses the current value of direction; otherwise each
        // candidate gets a random sign.
        int dir = sameDirection ? direction : (UnityEngine.Random.value < 0.5f ? 1 : -1);

        // Candidates start spinning now, while they are still at zero scale.
        stimulus.StartRotation(stimuliRotationSpeed, dir, changeDirection);
      }

      spawnFx.Play();
      // Prepares per-candidate progress for the window from spawnStimuliDelay to showTargetTime,
      // which UpdateTargetFirstTurn reads.
      spawnTimings.DistributeOverlapped(numStimuli, 1f/numStimuli, showTargetTime - spawnStimuliDelay);

      PlayAudio("constellation_memory_spheres_out");

    }

    private void StartTargetRotation()
    {
      SetState(TaskState.TargetFirstTurn);

      direction = UnityEngine.Random.value < 0.5f ? 1 : -1;

      // A speed of 1/showTargetTime makes one full turn last showTargetTime seconds.
      targetStimulus.StartRotation(1f / showTargetTime, direction);

      TrialStart();
      TutorialStepSpawn();
    }

    private void StartStimuliSelection()
    {
      SetState(TaskState.StimuliFirstTurns);
      // One candidate turn lasts 1/stimuliRotationSpeed seconds, and this phase allows numStimuli
      // - 1 turns: a speed of 0.25 with 4 candidates gives 12 seconds.
      stimuliFirstTurnsTime = (1 / stimuliRotationSpeed) * (numStimuli - 1);

      foreach (var stimuli in currentStimuli)
      {
        stimuli.fxRing.Play();
      }

      TrialWaitAnswer();
      TutorialStepSelect();
    }

    /// <summary>
    /// isNegative defaults to true; only a correct click passes false.
    /// </summary>
    private void DestroyTarget(bool isNegative = true)
    {
      SetState(TaskState.DestroyTarget);

      for (int i = 0; i < currentStimuli.Length; i++)
      {
        if (i != targetIndex)
        {
          // The matching candidate keeps its full size, and every other candidate shrinks to zero
          // over destroyTargetTime.
          currentStimuli[i].ScaleRelative(destroyTargetTime, Vector3.zero);
        }
      }

      if (isNegative)
      {
        destroyBadFx.Play();
      }
      else
      {
        destroyFx.Play();
        selectFx.Play();
        // Converts the matching candidate's world position into targetCont's local space for
        // selectFx.
        selectFx.transform.localPosition = targetCont.InverseTransformPoint(currentStimuli[targetIndex].transform.position);
      }

      PlayAudio("constellation_memory_end");
    }

    #region stimulus manipulation

    private PolygonsStimulus CreateStimulus(int[] symbols, Transform parent = null, bool isInteractable = true)
    {
      // figureType selects which pool prefab is spawned.
      PolygonsStimulus stimulus = stimuliPool.Spawn<PolygonsStimulus>((int)figureType);
      stimulus.AssignSymbols(symbols, colorsProvider.colors);
      stimulus.IsInteractable = isInteractable;
      
      // Starts invisible; the update phases scale it in.
      stimulus.transform.localScale = Vector3.zero;

      if (parent != null)
      {
        // Passing false keeps the local position, rotation and scale rather than the world ones.
        stimulus.transform.SetParent(parent, false);
      }

      return stimulus;
    }

    private void RecycleStimulus(PolygonsStimulus stimulus)
    {
      // Unsubscribing before pooling stops a reused instance from calling this task. Removing a
      // handler that was never added, as for the target, does nothing.
      stimulus.Select -= OnStimulusSelected;
      stimulus.Recycle();

      stimuliPool.Recycle(stimulus);
    }

    #endregion

    #region anser feed

    private void OnStimulusSelected(PolygonsStimulus stimulus)
    {
      // Clicks count only while the candidates are on offer. DestroyTarget leaves these states, so
      // any second click is ignored.
      if (state != TaskState.StimuliFirstTurns && state != TaskState.StimuliShrink)
      {
        return;
      }

      // A stimulus that is not in the row gives -1 and is treated as a wrong answer.
      int selectedId = Array.IndexOf(currentStimuli, stimulus);

      if ( selectedId == targetIndex)
      {
        // The score keeps its current value: 1 during the first turns, or the decayed value during
        // the shrink.
        TrialFinish(1, 0);
        DestroyTarget(false);

        PlayMiaReaction(new HeroesMiaReactions(EventSource.CogTask, "RightAnswer"));

        PlayAudio("constellation_memory_right_answer");
      }
      else
      {
        TrialFinish(0, 1);
        score = 0f;
        DestroyTarget();

        PlayMiaReaction(new HeroesMiaReactions(EventSource.CogTask, "WrongAnswer"));

        PlayAudio("constellation_memory_wrong_answer");
      }
    }

    #endregion
    #region overrides

    public override CogTaskKind GetKind()
    {
      return CogTaskKind.Polygons;
    }

    #endregion

    private void PlayAudio(string id)
    {
      PlayAudio(new HeroesAudio(EventSource.CogTask, id, speaker));  
    }

    #region tutorial steps

    private void TutorialStepSpawn()
    {
      SetHighlightPosition(targetStimulus);

      var marker = new TutorialMarker(tutorialHighlight);

      HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Polygons001AboutTask", marker, tapToContinueHint);
      // Input stays disabled from the start of this step.
      step.Start += InputController.Instance.DisableAllInput;

      ShowTutorial(step);
    }

    private void TutorialStepSelect()
    {
      PolygonsStimulus stimulus = null;

      // The loop ends holding currentStimuli[targetIndex].
      for(int i = 0; i < numStimuli; i++)
      {
        if (i == targetIndex)
        {
          stimulus = currentStimuli[i];
          break;
        }
      }

      SetHighlightPosition(stimulus);

      var marker = new TutorialMarker(tutorialHighlight);

      HeroesTutorial step = new HeroesTutorial(EventSource.CogTask, "Polygons002AboutTask", marker, selectFigureHint);

      // Complete is hooked only once the step starts, so the filters are cleared when the step
      // completes.
      step.Start += () => 
      {
        step.Complete += InputController.Instance.ClearFilters;
      };

      step.Waiting += () => 
      {
        // Replaces any earlier filters with ones that name only the matching candidate for cursor
        // out, over and click.
        InputController.Instance.ClearFilters();

        InputController.Instance.AddFilter(new InputFilter()
          {
            Listener = stimulus,
            Type = InputType.CursorOut,
          });
          
        InputController.Instance.AddFilter(new InputFilter()
          {
            Listener = stimulus,
            Type = InputType.CursorOver,
          });
          
        InputController.Instance.AddFilter(new InputFilter()
          {
            Listener = stimulus,
            Type = InputType.CursorClick,
            IsTrigger = true, 
          }
        );
      };

      ShowTutorial(step);
    }

    private void SetHighlightPosition(PolygonsStimulus target)
    {
      Vector3 highlightPosition = target.transform.position;
      // Keeps the highlight's own depth, so it moves only in x and y.
      highlightPosition.z = tutorialHighlight.transform.position.z;
      tutorialHighlight.transform.position = highlightPosition;
    }
    #endregion

    /// <summary>
    /// Idle is the only state that Update has no case for, so nothing advances in it.
    /// </summary>
    private enum TaskState
    {
      Idle,
      Spawn,
      TargetFirstTurn,
      StimuliFirstTurns,
      StimuliShrink,
      DestroyTarget,
    }
  }
}

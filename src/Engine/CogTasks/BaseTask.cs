/*
 * Base for a cognitive task component that counts trials solved correctly and in total and turns
 * them into a score. Subclasses bracket each trial with TrialStart and TrialFinish, or
 * TrialTerminate, while Update advances the trial timers. A task ends through EndTaskNormally or
 * TerminateTask, both of which raise Complete. Audio, tutorial and reaction requests are raised as
 * events for the hosting code, and nothing happens when no handler is attached.
 */
using UnityEngine;
using System;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;
using Galtenor.Metagames.Spaceship.CogTasks;

namespace Galtenor.Engine.CogTasks
{
    public abstract class BaseTask : MonoBehaviour
    {
        public event Action Complete;
        public event Action<AudioEvent> OnAudio;
        public event Action<TutorialEvent> OnTutorial;
        public event Action<BaseMiaReaction> OnMiaReaction;

        private int numSolvedCorrect;
        private int numSolvedTotal;

        private string _taskName;
        private string TaskName
        {
            // Computed from GetKind on first use and then cached.
            get { return _taskName ?? (_taskName = GetKind().ToString()); }
        }

        public TrialReporter TrialReporter { get; set; }

        public abstract CogTaskKind GetKind();

        public virtual void SetupDifficulties(ParamsVector taskParams)
        {
            difficulty = taskParams.GetDifficultyLevel(GetKind());
        }

        public int NumSolvedCorrect { get { return numSolvedCorrect; } }
        public int NumSolvedTotal { get { return numSolvedTotal; } }

        /// <summary>
        /// Timers hold -1 when inactive; Update advances only non-negative values, by the frame
        /// time.
        /// </summary>
        private float trialStartTimer = -1f;
        private float trialWaitAnswerTimer = -1f;
        private bool trialStarted;
        private int difficulty = -1;

        protected void TrialStart()
        {
            if (TrialReporter != null)
            {
            }
            trialStarted = true;
            trialStartTimer = 0f;
        }

        protected void TrialWaitAnswer()
        {
            trialWaitAnswerTimer = 0f;
        }

        /// <summary>
        /// Requires a prior TrialStart. Adds to the running totals, then resets both timers; for
        /// example, 1 correct and 2 wrong adds 1 to correct and 3 to total.
        /// </summary>
        protected void TrialFinish(int solvedCorrect, int solvedWrong, string customData = null)
        {
            if (!trialStarted) throw new InvalidOperationException("trial was not started");

            if (TrialReporter != null)
            {
            }

            numSolvedCorrect += solvedCorrect;
            numSolvedTotal += solvedCorrect + solvedWrong;

            trialStarted = false;
            trialStartTimer = -1f;
            trialWaitAnswerTimer = -1f;
        }

        /// <summary>
        /// Unlike TrialFinish, this does not require a started trial and leaves the counts
        /// unchanged.
        /// </summary>
        protected void TrialTerminate()
        {
            if (trialStarted)
            {
                trialStarted = false;
            }
            trialStartTimer = -1f;
            trialWaitAnswerTimer = -1f;
        }

        public void AccountResults(ICogTaskExecutionCallbacks callbacks)
        {
            // Skipped when no trial was counted, since GetScore would divide 0 by 0 and give NaN.
            if (numSolvedTotal > 0)
            {
                callbacks.ReportScore(GetScore());
            }
        }

        public virtual double GetScore()
        {
            // Fraction of counted answers that were correct; 3 correct out of 4 gives 0.75.
            return ((double)numSolvedCorrect / (double)numSolvedTotal);
        }

        protected virtual void Update()
        {
            if (trialStartTimer >= 0f) trialStartTimer += Time.deltaTime;
            if (trialWaitAnswerTimer >= 0f) trialWaitAnswerTimer += Time.deltaTime;
        }

        public virtual void Pause()
        {
            // Disabling the component stops Unity calling Update, which freezes the trial timers.
            enabled = false;
        }

        public virtual void Resume()
        {
            enabled = true;
        }

        /// <summary>
        /// Resets the counts only; trial state and timers are left as they are.
        /// </summary>
        public virtual void BeginTask()
        {
            numSolvedCorrect = 0;
            numSolvedTotal = 0;
        }

        protected void EndTaskNormally()
        {
            EndTask(false);
        }

        public virtual void EndTask(bool wasTerminated)
        {
            if (!wasTerminated)
            {
            }

            CompleteTask();
        }

        public virtual void TerminateTask()
        {
            TrialTerminate();
            CompleteTask();
        }

        private void CompleteTask()
        {
            if (Complete != null) Complete();
        }

        public virtual void PlayMiaReaction(BaseMiaReaction e)
        {
            if (OnMiaReaction != null) OnMiaReaction(e);
        }

        protected void ShowTutorial(TutorialEvent e)
        {
            if (OnTutorial != null) OnTutorial(e);
        }

        protected void PlayAudio(AudioEvent e)
        {
            if (OnAudio != null) OnAudio(e);
        }

        protected void StopAudio(AudioEvent e)
        {
            if (OnAudio != null)
            {
                // The passed event object is changed to a Stop event before it is raised, so the
                // caller's instance stays marked as Stop afterwards.
                e.Type = AudioEventType.Stop;
                OnAudio(e);
            }
        }
    }
}

/*
 * Coordinates a tutorial step: plays narrated tracks through Mia, holds the current hint and
 * marker, and reacts to scenario highlight states by starting the ring marker and showing hints.
 * It is also the ring generator's provider, supplying the marker's position, scale and rotation.
 * When the generator reports OnTrackingComplete, it shows the marker's highlights and raises
 * MarkerInSight. The isTrackRepeated flag set by the PlayTrack methods changes later highlight
 * states: repeated tracks restart the rings even after the marker was seen, and never show hints.
 */
using System;
using Galtenor.Mia;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Tutorial {
    public abstract class BaseTutorialController : MonoBehaviour, IScenarioDelegate, IRingMarkerProvider {

        public MiaBehaviour Mia;

        [Header("Ring Marker")]
        public RingMarkerGenerator ringGenerator;
        public PrefabsPool HighlightFxPool;

        [Header("Hints")] 
        public PrefabsPool hintsPool;

        [Header("Debug")]
        public bool ResetSettings;
        public bool ForceTutorials;

        /// <summary>
        /// Raised from OnTrackingComplete once a ring pass ends with the camera turned toward the
        /// marker.
        /// </summary>
        public event Action MarkerInSight;

        private TutorialHintContainer currentHint;
        /// <summary>
        /// Null means no marker; the provider getters then fall back to zero position, unit scale
        /// and identity rotation.
        /// </summary>
        private TutorialMarker? CurrentMarker;
        
        /// <summary>
        /// Cleared by ProvideMarker and set by OnTrackingComplete. While true, non-repeated tracks
        /// do not restart the rings.
        /// </summary>
        public bool IsMarkerInSight { get; private set; }

        [Header("Repeat Track")]
        [Tooltip("Allows repeating last track when waiting user's input for too long")]
        public bool allowRepeatLastTrack = true;
        public float repeatLastTrackInterval = 15;

        /// <summary>
        /// Set by every play method and read in OnScenarioState.
        /// </summary>
        private bool isTrackRepeated;
        
        private void Awake()
        {
            // Registers this object as the generator's provider before any highlight state can
            // start tracking.
            ringGenerator.Init(this);

            // Always reset settings when the game starts, just for the sake of it.
            // This setting is modified in several places and it would be difficult
            // to make sure every condition resets it correctly.
            ResetSettings = false;
            ForceTutorials = false;
        }

        public void PlayTrack(int index, bool isRepeated = false)
        {
            isTrackRepeated = isRepeated;
            // A negative index plays nothing, and this overload has no callback to run.
            if (index >= 0) {
                Mia.PlayTutorial(index, this, null);
            }
        }
        
        public void PlayTrack(int index, Action onComplete, bool isRepeated = false)
        {
            isTrackRepeated = isRepeated;
            if (index >= 0) {
                Mia.PlayTutorial(index, this, onComplete);
            } else {
                // With a negative index, the callback runs at once, before this method returns.
                onComplete();
            }
        }
        
        public void PlayTrackPortion(int index, string portionId, bool allowPlayFullTrack, Action onComplete, bool isRepeated = false)
        {
            isTrackRepeated = isRepeated;
            if (index >= 0) {
                Mia.PlayTutorialPortion(index, portionId, allowPlayFullTrack, this, onComplete);
            } else {
                onComplete();
            }
        }
        
        public void StopTrack(bool isFinished)
        {
            Mia.StopTutorial(isFinished);
        }

        public void ProvideHint(TutorialHintContainer hint)
        {
            // Passing null clears the hint; only a non-null hint is given the hints pool.
            currentHint = hint;

            if (currentHint != null)
            {
                hint.Init(hintsPool);
            }
        }

        public void HideHint()
        {
            if (currentHint != null)
            {
                currentHint.HideHint();
            }
        }

        /// <summary>
        /// Resetting IsMarkerInSight lets the next matching highlight state start the rings again
        /// for this marker.
        /// </summary>
        public virtual void ProvideMarker(TutorialMarker? marker)
        {
            CurrentMarker  = marker;
            IsMarkerInSight = false;
            
            if (CurrentMarker.HasValue)
            {
                foreach (TutorialHighlight highlight in CurrentMarker.Value.Highlights)
                {
                    Debug.Log("Provided Marker with highlight: " + highlight.name, highlight);
                    highlight.Init();
                }
            }
        }

        public virtual void HideMarker(bool isStepComplete = true)
        {
            // Only an unfinished step terminates the rings, without OnTrackingComplete, and hides
            // the highlights. A completed step leaves them as they are.
            if (!isStepComplete && CurrentMarker.HasValue) {
                ringGenerator.ForceFinish(true);

                foreach (TutorialHighlight highlight in CurrentMarker.Value.Highlights)
                {
                    highlight.Hide();
                }
            }
        }

        /// <summary>
        /// Called from OnTrackingComplete; logs an error instead of showing anything when no marker
        /// is set.
        /// </summary>
        void ShowHighlights()
        {
            if (CurrentMarker.HasValue)
            {
                foreach (TutorialHighlight highlight in CurrentMarker.Value.Highlights)
                {
                    highlight.Show(HighlightFxPool);
                }
            }
            else
            {
                Debug.LogError("AnimationState.StateType.Highlight issued but no markers provided", this);
            }
        }

        #region IRingMarkerProvider

        public Vector3 GetMarkerPosition()
        {
            return CurrentMarker.HasValue ? CurrentMarker.Value.Position : Vector3.zero;
        }

        public Vector3 GetMarkerScale()
        {
            return CurrentMarker.HasValue ? CurrentMarker.Value.Scale : Vector3.one;
        }

        public Quaternion GetMarkerRotation()
        {
            return CurrentMarker.HasValue ? CurrentMarker.Value.Rotation : Quaternion.identity;
        }

        /// <summary>
        /// The highlights are shown and IsMarkerInSight is set before listeners run, so handlers
        /// already see the marker as in sight.
        /// </summary>
        public void OnTrackingComplete()
        {
            ShowHighlights();
            IsMarkerInSight = true;
            
            if (MarkerInSight != null)
            {
                MarkerInSight();
            }
        }

        /// <summary>
        /// Without terminate, the generator decides by camera angle whether to complete tracking or
        /// replay the rings.
        /// </summary>
        public void ForceFinishAnimations()
        {
            ringGenerator.ForceFinish();
        }

        /// <summary>
        /// An empty state id matches every highlight; otherwise the ids must be equal.
        /// </summary>
        private bool HighlightIdMatches(ScenarioTrack.AnimationState animationState, string highlightId)
        {
            if (String.IsNullOrEmpty(animationState.HighlightId))
            {
                // this highlight is not selective, start tracking
                return true;
            }

            // this highlight ID was passed to StartHighlightSequence,
            // only start tracking if this highlight is expected to be tracked
            return highlightId == animationState.HighlightId;
        }

        private bool MarkerHighlightIdMatches(ScenarioTrack.AnimationState animationState, TutorialMarker marker)
        {
            if (String.IsNullOrEmpty(animationState.HighlightId))
            {
                // this highlight is not selective, start tracking
                return true;
            }

            // A marker without a highlight array counts as a match.
            if (marker.Highlights == null)
            {
                // no highlights attached, will cause null exception
                return true;
            }

            // this highlight ID was passed to StartHighlightSequence,
            // only start tracking if this highlight is expected to be tracked
            if (marker.Highlights.Length == 1 && HighlightIdMatches(animationState, marker.Highlights[0].highlightId))
            {
                return true;
            }

            // With several highlights, every id must equal the state's id. For example, state "a"
            // with highlights "a" and "b" gives false. An empty array gives true.
            foreach (TutorialHighlight highlight in marker.Highlights)
            {
                if (!HighlightIdMatches(animationState, highlight.highlightId))
                {
                    return false;
                }
            }

            return true;
        }

        public void OnScenarioState(ScenarioTrack.AnimationState animationState)
        {
            switch (animationState.Type)
            {
                case ScenarioTrack.AnimationState.StateType.Highlight:
                    // The generator is enabled exactly while tracking, so this check prevents a
                    // second start during a running track.
                    if (CurrentMarker.HasValue && MarkerHighlightIdMatches(animationState, CurrentMarker.Value) && !ringGenerator.enabled)
                    {
                        if (!IsMarkerInSight || isTrackRepeated)
                        {
                            ringGenerator.StartTracking();
                        }
                    }

                    // Hints appear only on non-repeated tracks, and only when the state's id is
                    // empty or equals the hint's id.
                    if (!isTrackRepeated && currentHint != null && HighlightIdMatches(animationState, currentHint.highlightId))
                    {
                        currentHint.ShowHint();
                    }
                    break;
            }
        }

        /// <summary>
        /// Both track callbacks are passed straight to Mia.
        /// </summary>
        public void OnTrackStarted(int index, ScenarioTrack track)
        {
            Mia.OnTrackStarted(index, track);
        }

        public void OnTrackComplete(int index, ScenarioTrack track, bool isFinished)
        {
            Mia.OnTrackComplete(index, track, isFinished);
        }

        #endregion
    }
}

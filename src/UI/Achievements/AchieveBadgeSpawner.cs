/*
 * Shows a badge for each completed achievement quest, one at a time, and keeps it up until the
 * player looks toward it. Start waits a second, then subscribes to quest completions once the
 * environment is ready. Completions that arrive while a badge is up or the spawner is paused are
 * queued, and TryShowNext shows the next one when a badge hides or on Resume. Update tracks the
 * angle between the camera's forward direction and a direction fixed in Start, and TrackSight
 * pulses the badge until that angle drops below minCameraAngle, then hides it after hideDelay.
 */
using Galtenor.Animations;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Quests;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.UI.Achievements
{
    public class AchieveBadgeSpawner : MonoBehaviour, IPausable
    {
        [Header("Animation")]
        public BadgeAnimator animator;

        [Header("Content")]
        public Transform badge;
        public Image iconImage;
        public Text titleTextField;

        [Header("Values")]
        public float minCameraAngle = 30f;
        public float hideDelay = 0.5f;

        [Header("References")]
        public MonoBehaviour audioProviderBehaviour;

        public event System.Action BadgeHided;

        /// <summary>
        /// True from ShowBadge until the badge has hidden; it keeps badges from overlapping.
        /// </summary>
        bool isBusy;
        bool isPaused;
        float headingAngle;
        /// <summary>
        /// Captured once in Start, from the camera's position at that moment to this object.
        /// </summary>
        Vector3 headingVector;
        Transform cameraTransform;
        WaitForSeconds waitForHide;
        WaitForEndOfFrame waitEndFrame = new WaitForEndOfFrame();

        Queue<QuestDesc> descQueue = new Queue<QuestDesc>();

        QuestsManager questsManager;
        IAudioProvider audioProvider;

        #region IPausable

        /// <summary>
        /// Pausing queues new badges and freezes the angle update, so a badge already in TrackSight
        /// is judged by its last angle.
        /// </summary>
        public void Pause()
        {
            isPaused = true;
        }

        public void Resume()
        {
            isPaused = false;
            TryShowNext();
        }

        #endregion

        #region Behaviour lifecycle

        // Use this for initialization
        void Start()
        {
            audioProvider = audioProviderBehaviour as IAudioProvider;
            badge.gameObject.SetActive(false);
            cameraTransform = Camera.main.transform;
            headingVector = transform.position - cameraTransform.position;
            waitForHide = new WaitForSeconds(hideDelay);
            StartCoroutine(DelayedSubscribe());
        }

        /// <summary>
        /// Subscribes only if the environment is not ready yet; OnEnironmentReady unsubscribes
        /// itself, so it runs once.
        /// </summary>
        IEnumerator DelayedSubscribe()
        {
            yield return new WaitForSeconds(1f);
            if (GaltenorEnvironment.Current.IsReady)
            {
                OnEnironmentReady();
            }
            else {
                GaltenorEnvironment.Current.Ready += OnEnironmentReady;    
            }
        }

        void OnEnironmentReady()
        {
            GaltenorEnvironment.Current.Ready -= OnEnironmentReady;
            questsManager = GaltenorEnvironment.Current.QuestsManager;
            questsManager.QuestComplete += OnQuestComplete;
        }

        void OnDestroy()
        {
            if (questsManager != null)
            {
                questsManager.QuestComplete -= OnQuestComplete;
            }
        }

        void Update()
        {
            if (isPaused) return;
            headingAngle = Vector3.Angle(cameraTransform.forward, headingVector);
        }

        #endregion

        #region New items showing queue handling

        /// <summary>
        /// Only achievements produce badges; other quest kinds are ignored.
        /// </summary>
        void OnQuestComplete(QuestKind kind, IQuest quest, QuestDesc desc)
        {
            if (kind != QuestKind.Achievement) return;

            if (isBusy || isPaused)
            {
                descQueue.Enqueue(desc);
            }
            else {
                ShowBadge(desc);
            }
        }

        /// <summary>
        /// Sets busy before the show animation, so completions that arrive meanwhile are queued.
        /// </summary>
        void ShowBadge(QuestDesc desc)
        {
            titleTextField.text = desc.title.ToUpper();
            iconImage.sprite = questsManager.LoadIcon(desc);
            if (audioProvider != null)
            {
                audioProvider.PlayAudio("AchievementSound");
            }
            isBusy = true;
            animator.Show(OnBadgeShown);
        }

        void OnBadgeShown()
        {
            StartCoroutine(TrackSight());
        }

        /// <summary>
        /// Clears busy before raising BadgeHided, so TryShowNext can then pull the next queued
        /// badge.
        /// </summary>
        void OnBadgeHided()
        {
            isBusy = false;
            if (BadgeHided != null)
            {
                BadgeHided.Invoke();
            }
            TryShowNext();
        }

        void TryShowNext()
        {
            if (isBusy == false && descQueue.Count > 0)
            {
                ShowBadge(descQueue.Dequeue());
            }
        }

        /// <summary>
        /// Pulses only if the badge starts out of sight, then checks once per frame. For example,
        /// with minCameraAngle at 30, the camera must turn within 30 degrees of the captured
        /// direction. Once in sight, the pulse ends and the badge hides after hideDelay.
        /// </summary>
        IEnumerator TrackSight()
        {
            if (!isInSight)
            {
                animator.Pulse();
            }

            while(!isInSight)
            {
                yield return waitEndFrame;
            }

            animator.Terminate();

            yield return waitForHide;

            animator.Hide(OnBadgeHided);
        }

        bool isInSight
        {
            get {
                return headingAngle < minCameraAngle;
            }
        }
        #endregion
    }
}

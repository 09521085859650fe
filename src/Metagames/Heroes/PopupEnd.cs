/*
 * Coordinates three child animators. Awake hides content and passes sequenceSpeed to each child as
 * its parentSpeed. ShowAnim activates content, resets the children and fires their StartAnim at
 * staggered times, while HideAnim shrinks and fades the root. Keypad 1 and Keypad 2 trigger
 * ShowAnim and HideAnim.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using System.Collections;

namespace Galtenor.Metagames.Heroes
{
    public class PopupEnd : MonoBehaviour
    {
        public PopupEndHeadAnim popupEndHeadAnim;
        public PopupEndScoreAnim popupEndScoreAnim;
        public PopupEndMenuAnim popupEndMenuAnim;
        public RectTransform self;
        public GameObject content;

        public Sequence startSequence;

        public Ease alphaEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;

        public float sequenceSpeed = 3;

        /// <summary>
        /// False until the first ShowAnim has waited one frame after activating content; after that
        /// it stays true.
        /// </summary>
        private bool childrenStarted;

        private IEnumerator ShowAnimAfterChildrenStart()
        {
            // Waiting one frame lets components activated together with content run Start, which
            // records their rest pose, before ResetAnim and StartAnim use that pose.
            yield return null;
            childrenStarted = true;
            ShowAnim();
        }

        public void ShowAnim()
        {
            content.SetActive(true);

            if (!childrenStarted)
            {
                StartCoroutine(ShowAnimAfterChildrenStart());
                return;
            }

            CanvasGroup selfAlpha = self.GetComponent<CanvasGroup>();

            selfAlpha.alpha = 1;
            self.SetLocalScale(1);

            popupEndHeadAnim.ResetAnim();
            popupEndScoreAnim.ResetAnim();
            popupEndMenuAnim.ResetAnim();

            startSequence.Kill();
            startSequence = DOTween.Sequence();
            // The 0.5 s interval sets the sequence length. The callbacks fire the score intro at
            // 0, the head intro at 0.2 s and the menu intro at 0.4 s, and each child builds its
            // own sequence.
            startSequence.AppendInterval(0.5f)
                        .InsertCallback(0.2f, popupEndHeadAnim.StartAnim)
                        .InsertCallback(0, popupEndScoreAnim.StartAnim)
                        .InsertCallback(0.4f, popupEndMenuAnim.StartAnim);
        }

        public void HideAnim()
        {
            CanvasGroup selfAlpha = self.GetComponent<CanvasGroup>();

            startSequence = DOTween.Sequence();
            // With sequenceSpeed 3, the scale takes 0.75 s and the fade runs from 0.4 s to about
            // 0.83 s.
            startSequence.Append(self.DOScale(0.5f, sequenceSpeed / 4).SetEase(fadeEase))
                        .Insert(0.4f, selfAlpha.DOFade(0, sequenceSpeed / 7).SetEase(alphaEase));
        }

        private void Awake()
        {
            content.SetActive(false);

            // This is set in Awake so that the children already hold this speed before any of
            // their StartAnim calls run.
            popupEndHeadAnim.parentSpeed = sequenceSpeed;
            popupEndScoreAnim.parentSpeed = sequenceSpeed;
            popupEndMenuAnim.parentSpeed = sequenceSpeed;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                ShowAnim();
            }
            if (Input.GetKeyDown(KeyCode.Keypad2))
            {
                HideAnim();
            }
        }
    }
}

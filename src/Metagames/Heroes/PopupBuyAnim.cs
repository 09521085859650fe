/*
 * Drives the show and hide tweens of a popup built from several RectTransforms, each of which
 * needs a CanvasGroup for its alpha. Start records every part's rest local position, rotation and
 * scale, and then ResetAnim moves the parts to offset, hidden start values. StartAnim tweens the
 * parts back to the recorded values in one staggered DOTween sequence, and FadeAnim shrinks and
 * fades the whole popup. ResetAnim also undoes what FadeAnim changes, so a reset must come before
 * the popup is shown again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace Galtenor.Metagames.Heroes
{
    public class PopupBuyAnim : MonoBehaviour
    {
        public RectTransform self;
        public RectTransform back;
        public RectTransform arrow;
        public RectTransform down;
        public RectTransform melee;
        public RectTransform range;
        public RectTransform land;
        public RectTransform header;
        public RectTransform text;

        /// <summary>
        /// Snapshot of one transform's local pose: SetParam copies the position, rotation and scale
        /// into the struct, and GetParam writes the stored values back. Because the snapshots below
        /// are non-readonly fields, calling SetParam on a field updates that field in place.
        /// </summary>
        public struct defaultTransform
        {
            public Vector3 d_position;
            public Quaternion d_rotation;
            public Vector3 d_scale;

            public void SetParam(Transform parent)
            {
                d_position = parent.localPosition;
                d_rotation = parent.localRotation;
                d_scale = parent.localScale;
            }

            public void GetParam(Transform parent)
            {
                parent.localPosition = d_position;
                parent.localRotation = d_rotation;
                parent.localScale = d_scale;
            }
        }

        /// <summary>
        /// Rest poses, filled once in Start; StartAnim reads their positions and scales as tween
        /// targets. self has no snapshot because ResetAnim sets its scale and alpha to 1 directly.
        /// </summary>
        defaultTransform backDefault;
        defaultTransform meleeDefault;
        defaultTransform rangeDefault;
        defaultTransform landDefault;
        defaultTransform headerDefault;
        defaultTransform arrowDefault;
        defaultTransform downDefault;
        defaultTransform textDefault;

        public Sequence startSequence;
        /// <summary>
        /// Base duration in seconds that every tween divides: with the default 1, parentSpeed / 4
        /// is 0.25 s and parentSpeed / 7 is about 0.14 s. The Insert offsets in the sequences are
        /// fixed seconds and do not scale with this value.
        /// </summary>
        [HideInInspector] public float parentSpeed = 1;
        public Ease alphaEase = Ease.Linear;
        public Ease elasticEase = Ease.Linear;
        public Ease fadeEase = Ease.Linear;

        private void Start()
        {
            // The snapshots must be taken before ResetAnim moves the parts. In the other order,
            // the recorded rest pose would be the hidden pose, and StartAnim would tween the parts
            // to where they already are.
            backDefault.SetParam(back);
            landDefault.SetParam(land);
            headerDefault.SetParam(header);
            arrowDefault.SetParam(arrow);
            downDefault.SetParam(down);
            textDefault.SetParam(text);
            meleeDefault.SetParam(melee);
            rangeDefault.SetParam(range);

            ResetAnim();
        }

        public void ResetAnim()
        {
            // Stops a running intro or fade so that it cannot keep writing over the start values
            // set below.
            startSequence.Kill();

            // Each part needs a CanvasGroup; without one, GetComponent returns null and the alpha
            // writes below throw.
            CanvasGroup arrowAlpha = arrow.GetComponent<CanvasGroup>();
            CanvasGroup downAlpha = down.GetComponent<CanvasGroup>();
            CanvasGroup landAlpha = land.GetComponent<CanvasGroup>();
            CanvasGroup headerAlpha = header.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup meleeAlpha = melee.GetComponent<CanvasGroup>();
            CanvasGroup rangeAlpha = range.GetComponent<CanvasGroup>();
            CanvasGroup selfAlpha = self.GetComponent<CanvasGroup>();

            // Every part starts transparent and shifted on Y, and the header and back start
            // collapsed to zero width or height, so that StartAnim can slide, grow and fade them
            // in.
            headerAlpha.alpha = 0;
            header.SetLocalPositionY(-137);
            header.localScale = new Vector3(0, 1, 1);

            textAlpha.alpha = 0;
            text.SetLocalPositionY(-10);

            back.localScale = new Vector3(1, 0, 1);
            downAlpha.alpha = 0;

            arrowAlpha.alpha = 0;
            arrow.SetLocalPositionY(-114);

            meleeAlpha.alpha = 0;
            melee.SetLocalPositionY(-33);

            rangeAlpha.alpha = 0;
            range.SetLocalPositionY(-58);

            landAlpha.alpha = 0;
            land.SetLocalPositionY(-83);

            // Undoes FadeAnim's shrink and fade on the root.
            selfAlpha.alpha = 1;
            self.SetLocalScale(1);
        }

        public void FadeAnim()
        {
            CanvasGroup selfAlpha = self.GetComponent<CanvasGroup>();

            // An earlier sequence is killed only while it is playing, before the reference is
            // replaced.
            if (startSequence != null && startSequence.IsPlaying())
            {
                startSequence.Kill();
            }

            startSequence = DOTween.Sequence();
            // The root shrinks to half size over parentSpeed / 4 while the fade starts at a fixed
            // 0.4 s. With parentSpeed 1, the scale ends at 0.25 s and the fade runs from 0.4 s to
            // about 0.54 s.
            startSequence.Append(self.DOScale(0.5f, parentSpeed / 4).SetEase(fadeEase))
                        .Insert(0.4f, selfAlpha.DOFade(0, parentSpeed / 7).SetEase(alphaEase));
        }

        public void StartAnim()
        {
            CanvasGroup landAlpha = land.GetComponent<CanvasGroup>();
            CanvasGroup headerAlpha = header.GetComponent<CanvasGroup>();
            CanvasGroup textAlpha = text.GetComponent<CanvasGroup>();
            CanvasGroup meleeAlpha = melee.GetComponent<CanvasGroup>();
            CanvasGroup rangeAlpha = range.GetComponent<CanvasGroup>();
            CanvasGroup arrowAlpha = arrow.GetComponent<CanvasGroup>();
            CanvasGroup downAlpha = down.GetComponent<CanvasGroup>();

            startSequence = DOTween.Sequence();
            // Timeline with parentSpeed 1: the header widens and fades in over 0–0.25 s. The
            // second Append starts at 0.25 s, where the header slides to its rest Y while back
            // grows, down appears at once (its fade has zero duration), and arrow rises and fades.
            // text starts at 0.2 s, and land, range and melee follow at 0.8, 1.0 and 1.2 s.
            startSequence.Append(header.DOScaleX(headerDefault.d_scale.x, parentSpeed / 4).SetEase(elasticEase))
                        .Join(headerAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Append(header.DOLocalMoveY(headerDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Join(back.DOScale(backDefault.d_scale, parentSpeed / 4).SetEase(elasticEase))
                        .Join(downAlpha.DOFade(1, 0).SetEase(alphaEase))
                        .Join(arrow.DOLocalMoveY(arrowDefault.d_position.y, parentSpeed / 7).SetEase(alphaEase))
                        .Join(arrowAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.2f, text.DOLocalMoveY(textDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(0.2f, textAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(1.2f, melee.DOLocalMoveY(meleeDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(1.2f, meleeAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(1f, range.DOLocalMoveY(rangeDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(1f, rangeAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase))
                        .Insert(0.8f, land.DOLocalMoveY(landDefault.d_position.y, parentSpeed / 4).SetEase(elasticEase))
                        .Insert(0.8f, landAlpha.DOFade(1, parentSpeed / 7).SetEase(alphaEase));
        }
    }
}

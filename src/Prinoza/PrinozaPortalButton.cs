/*
 * Hover effect for a metagame portal button: a header and a footer unfold vertically and fade in
 * on pointer over, and fold away on pointer out. Awake collapses both to zero height and alpha.
 * Init shows this metagame's score from MetagameScoreManager and subscribes to the hover events.
 * Each hover event stops the running animation and starts a new one from the current state.
 */
using UnityEngine;
using System.Collections;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Audio;
using Galtenor.UI;
using UnityEngine.UI;

namespace Galtenor.Prinoza {
	public class PrinozaPortalButton : MonoBehaviour {
		public MetagameKind metagameKind;
		
		[Header("References")]
		public SimpleUiButton button;
		public CanvasGroup headerGroup;
		public CanvasGroup footerGroup;

		[Header("Score")]
		public Text scoreTitle;
		public Text scoreTextField;

		[Header("Animation")]
		public float animationTime = 1; // Time of defolding and folding

		private bool scoreEnabled = true;
		/// <summary>
		/// The setter also shows or hides both score texts, so it needs them assigned.
		/// </summary>
		public bool ScoreEnabled {
			get {
				return scoreEnabled;
			}
			set {
				scoreEnabled = value;
				scoreTitle.gameObject.SetActive(scoreEnabled);
				scoreTextField.gameObject.SetActive(scoreEnabled);
			}
		}

		private WaitForEndOfFrame waitEndFrame;

		private Transform headerTransform;
		private Transform footerTransform;

		void Awake() {
			waitEndFrame = new WaitForEndOfFrame();
            headerTransform = headerGroup.transform;
            footerTransform = footerGroup.transform;

            // The footer takes the header's scale with y set to 0, so the two share x and z from
            // then on.
            var scale = headerTransform.localScale;
            scale.y = 0;

            footerGroup.alpha = headerGroup.alpha = 0;
            footerTransform.localScale = headerTransform.localScale = scale;
        }

		public void Init(IAudioProvider audioProvider, MetagameScoreManager scoreManager) {
			button.SetAudioProvider(audioProvider);
			scoreTextField.text = scoreManager.GetScore(metagameKind);

			button.Out += OnButtonOut;
			button.Over += OnButtonOver;
		}

		void OnButtonOut(SimpleButton btn) {
			// Restarting from the current values lets a fold that reverses mid-way continue
			// smoothly.
			StopAllCoroutines();
			StartCoroutine(PartsAnimation(true));
		}

		void OnButtonOver(SimpleButton btn) {
			StopAllCoroutines();
			StartCoroutine(PartsAnimation(false));
		}

		/// <summary>
		/// Lerps from the current scale and alpha to the target over the full animationTime,
		/// whatever the distance. With animationTime 1, folding from alpha 0.6 still takes 1s. The
		/// clamp makes the last frame land on the target exactly.
		/// </summary>
		IEnumerator PartsAnimation(bool fadeOut = false) {
  			var elapsed = 0f;
			var scale = headerTransform.localScale;
            var fromY = scale.y;
            var fromA = headerGroup.alpha;
			var to = fadeOut ? 0f : 1f;

			while(elapsed < animationTime) {
				elapsed += Time.deltaTime;
				var t = Mathf.Clamp01(elapsed / animationTime);

                scale.y = Mathf.Lerp(fromY, to, t);
                headerTransform.localScale = scale;
                footerTransform.localScale = scale;

				var a = Mathf.Lerp(fromA, to, t);
                footerGroup.alpha = headerGroup.alpha = a;
			   
				yield return waitEndFrame;
			}
		}
	}
}

using UnityEngine;
using UnityEngine.UI;
using Galtenor.UI;

namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// This script is used to animate a diagram representing score of current task.
	/// </summary>
	public class HeroesCogtaskScoreDiagramAnimator : MonoBehaviour
	{
		[Header("References")]
		public Transform bottomPoint;
		public Image imageScoreMeter;
		public Image backGround;
		public CanvasGroup canvasGroup;
		
		[Header("Timings")]
		public float raiseDuration = 0.35f;
		public AnimationCurve raiseCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		
		public float scoreIncSpeed = 0.75f;
		public AnimationCurve meterCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		
		public float disappearDuration = 1.5f;

		enum State
		{
			Idle,
			Raising,
			Counting,
			ShowWait,
			Disappearing
		}

		State state;

		Vector3 moveDirection;
		Vector3 bottomPosition;
		float timer;
		float countDuration;
		float targetScore;
		float showWaitDuration;

		// caching these components

		GameObject canvasGameObject;
		Transform canvasTransform;

		void Awake()
		{
			canvasGameObject = canvasGroup.gameObject;
			canvasTransform = canvasGroup.transform;
			
			// The bottom point is converted into the canvas parent's local space, so that it can
			// be used as a localPosition.
			bottomPosition = canvasTransform.parent.InverseTransformPoint(bottomPoint.position);
			
			// The offset from the bottom point to the canvas's resting position; the raise
			// animation travels along this whole vector.
			moveDirection = canvasTransform.localPosition - bottomPosition;
		}

		public void Clean()
		{
			canvasGameObject.SetActive(false);
		}

		/// <summary>
		/// Score is treated as a fill ratio. SetFillAmount suggests 0 to 1, and the wait-time
		/// formula assumes it.
		/// </summary>
		public void Launch(float score)
		{
			canvasGameObject.SetActive(true);

			// init state
			canvasTransform.localPosition = bottomPosition;
            imageScoreMeter.SetFillAmount(0);
            canvasGroup.alpha = 0;

			// init timer
			timer = 0;

			// init score's ratio

			targetScore = score;

			if (backGround != null)
			{
				// A zero score turns the background red.
				if (targetScore == 0)
					backGround.color = Color.red;
				else
					backGround.color = Color.white;
			}

			// init score's counting part

			countDuration = score / scoreIncSpeed;

			// init score's waiting part
			showWaitDuration = (1 - score) / scoreIncSpeed;

			state = State.Raising;
		}

		void Update()
		{
			switch (state)
			{
			case State.Raising:
				// update timer
				timer += Time.deltaTime;

				// compute normalized time
				float t = Mathf.Clamp01(timer / raiseDuration);

				canvasTransform.localPosition = bottomPosition + moveDirection * raiseCurve.Evaluate(t);
				canvasGroup.alpha = t;

				// switch to counting if completed
				if (timer >= raiseDuration)
				{
					// The overshoot carries into the next stage, so slow frames do not make the
					// animation last longer.
					timer -= raiseDuration;
					state = State.Counting;
				}

				break;
			case State.Counting:
				// update timer
				timer += Time.deltaTime;

				// compute normalized time
				float u = Mathf.Clamp01(timer / countDuration);

                imageScoreMeter.SetFillAmount(Mathf.Lerp(0, targetScore, meterCurve.Evaluate(u)));

				// switch to disappearing if completed
				if (timer >= countDuration)
				{
					timer -= countDuration;
					state = State.Disappearing;
				}

				break;
			case State.ShowWait:
				// update timer
				timer += Time.deltaTime;

				// switch to disappearing if completed
				if (timer >= showWaitDuration)
				{
					state = State.Disappearing;
				}

				break;
			case State.Disappearing:
				// update timer
				timer += Time.deltaTime;

				// Alpha fades from 1 to 0 over disappearDuration; the object is hidden once the
				// fade ends.
				canvasGroup.alpha = 1 - Mathf.Clamp01(timer / disappearDuration);

				if (timer >= disappearDuration)
				{
					state = State.Idle;
					canvasGameObject.SetActive(false);
				}

				break;
			}
		}
	}
}

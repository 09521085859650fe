/*
 * Spawns a level banner (pool index 0) or a wave banner (pool index 1) and moves it to
 * panelPosition. A coroutine then waits one frame, plays the show animation and waits its
 * duration. It plays the hide animation, waits the same duration again, recycles the banner and
 * invokes the optional callback.
 */
using Galtenor.Tools;
using UnityEngine;
using System.Collections;
using System;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesLevelPanelController : MonoBehaviour
	{
		[Header("References")]
		public PrefabsPool prefabsPool;
		public Transform panelPosition;

		/// <summary>
		/// Only one callback is held. A second Show before the first coroutine ends replaces it,
		/// and both coroutines read this field when they finish.
		/// </summary>
		private Action onComplete;

		public void ShowLevel(int level, int wave, Action onComplete = null)
		{
			var panel = prefabsPool.Spawn<HeroesLevelPanel>(0);
			panel.levelText.text = string.Format("LEVEL {0}", level);
			panel.waveText.text = string.Format("WAVE {0}", wave);
			Show(panel, onComplete);
		}

		public void ShowWave(int wave, bool isLastwave, Action onComplete = null)
		{
			var panel = prefabsPool.Spawn<HeroesWavePanel>(1);
			panel.waveText.text = wave.ToString();
			panel.waveNumber.SetActive(!isLastwave);
			panel.lastWaveText.SetActive(isLastwave);
			Show(panel, onComplete);
		}

		void Show(IHeroesPanel panel, Action onComplete)
		{
			this.onComplete = onComplete;
			(panel as Component).transform.position = panelPosition.position;
			StartCoroutine(StartAnimation(panel));
		}

		IEnumerator StartAnimation(IHeroesPanel panel)
		{
			yield return new WaitForEndOfFrame();
			panel.ShowAnim();
			yield return new WaitForSeconds(panel.GetAnimDuration());
			panel.HideAnim();
			yield return new WaitForSeconds(panel.GetAnimDuration());
			prefabsPool.Recycle((panel as Component).transform);
			if (onComplete != null)
				onComplete();
		}
	}
}

/*
 * Wave-intro banner that holds the wave number text and the objects toggled between a numbered
 * wave and the last-wave label, and forwards show, hide and duration calls to its NewWave
 * animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesWavePanel : MonoBehaviour, IHeroesPanel
	{
		[Header("Content")]
		public Text waveText;
		public GameObject waveNumber;
		public GameObject lastWaveText;
		[Header("Animation")]
		public NewWave panelAnimation;

		public void ShowAnim()
		{
			panelAnimation.ShowAnim();
		}

		public void HideAnim()
		{
			panelAnimation.HideAnim();
		}

		public float GetAnimDuration()
		{
			return panelAnimation.newWaveAnim.startSequence.Duration();
		}
	}
}

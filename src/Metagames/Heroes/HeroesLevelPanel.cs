/*
 * Level-intro banner that exposes its two text fields and forwards show, hide and duration calls
 * to its NewLevel animation, so it can be driven through IHeroesPanel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesLevelPanel : MonoBehaviour, IHeroesPanel
	{
		[Header("Content")]
		public Text levelText;
		public Text waveText;
		[Header("Animation")]
		public NewLevel panelAnimation;
		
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
			return panelAnimation.newLevelAnim.startSequence.Duration();
		}
	}
}

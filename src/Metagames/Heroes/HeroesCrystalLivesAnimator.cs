/*
 * Shows lives as the fill of a UI image. Init stores the maximum and must run before LivesChanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
  public class HeroesCrystalLivesAnimator : MonoBehaviour
  {
    [Header("References")]
    public Image livesImg;

    [Header("Settings")]
    public float minFillAmountValue = 0.7f;

    private int maxLives;

    public void Init(int currentLives, int maxLives)
    {
      this.maxLives = maxLives;

      SetLives(currentLives);
    }

    public void DeltaUpdate(float deltaTime)
    {
      
    }

    public void LivesChanged(int newLives)
    {
      SetLives(newLives);
    }

    private void SetLives(int newLives)
    {
      float livesRatio = (float)newLives / (float)maxLives;
      livesRatio = Mathf.Clamp01(livesRatio);

      // Full lives fill the image up to minFillAmountValue and zero lives fill nothing: 3 of 5
      // lives with 0.7 gives 0.42.
      float fillAmount = Mathf.Lerp(0f, minFillAmountValue, livesRatio);

      livesImg.SetFillAmount(fillAmount);
    }
  }
}

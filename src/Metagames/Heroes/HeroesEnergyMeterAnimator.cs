/*
 * Maps energy to a bar width and an optional text label.
 */
using UnityEngine;
using UnityEngine.UI;

using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes
{
  public class HeroesEnergyMeterAnimator : MonoBehaviour
  {
    public RectTransform energyRect;
    public float widthMin = 10f;
    public float widthMax = 100f;

    public Text energyText;

    private float energyLimit;

    public void Init(float currentEnergy, float energyLimit, float energyAtStart)
    {
      this.energyLimit = energyLimit;

      SetEnergy(currentEnergy);
    }

    public void DeltaUpdate(float deltaTime)
    {

    }

    public void EnergyChanged(float newEnergy)
    {
      SetEnergy(newEnergy);
    }

    private void SetEnergy(float energy)
    {
      // Energy above the limit fills the bar fully while the text still shows the real value, such
      // as 150/50. Values are floored, so 37.8 shows as 37.
      float t = Mathf.Clamp01(energy / energyLimit);

      energyRect.SetWidth(Mathf.Lerp(widthMin, widthMax, t));

      if(energyText != null)
      {
        energyText.text = $"{Mathf.FloorToInt(energy)}/{Mathf.FloorToInt(energyLimit)}";  
      }
    }
  }
}

/*
 * Keeps a lives count between 0 and a maximum. After each change it updates the number text and
 * passes the count to the lives animator.
 */
using UnityEngine;
using UnityEngine.UI;

using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes
{
  public class HeroesCrystallController: MonoBehaviour
  {
    [Header("References")]
    public HeroesCrystalLivesAnimator animator;
    public Text currentLivesText;

    private int currentLives;

    private int maxLives;

    public int CurrentLives
    {
      get{ return currentLives; }
    }

    public void Run(int lives, int maxLives = -1)
    {
      this.currentLives = lives;

      // A negative maxLives, including the default -1, makes the starting lives the maximum.
      this.maxLives = maxLives < 0 ? lives : maxLives;

      UpdateText();

      animator.Init(currentLives, this.maxLives);
    }

    public void AddLife()
    {      
      currentLives += 1;

      if (currentLives > maxLives)
      {
        currentLives = maxLives;
      }

      UpdateText();

      animator.LivesChanged(currentLives);
    }

    public void RemoveLifes(int damage)
    {
      // RemoveLifes never leaves lives below zero, whatever the damage.
      currentLives -= damage;

      if (currentLives < 0)
      {
        currentLives = 0;
      }

      UpdateText();

      animator.LivesChanged(currentLives);
    }


    private void UpdateText()
    {
      currentLivesText.text = currentLives.ToString();
    }
  }
}

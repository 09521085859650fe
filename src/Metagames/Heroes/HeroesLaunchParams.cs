/*
 * Serializable launch data holding only a level index.
 */
using System;

using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes
{
  [Serializable]
  public class HeroesLaunchParams
  {
    public int levelIndex;
  }
}

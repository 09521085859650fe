/*
 * Extension helpers for hero gameplay. Treasure loot kinds are ranked by their position in a fixed
 * small, medium, large list, and the upgrade and downgrade steps move along that list. Hero sides
 * map to path cell ownership, the opposite side, a movement sign and a starting cell and
 * coordinate on a path. The side helpers throw ArgumentException for any value other than Player
 * or Enemy.
 */
using System;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
  public static class HeroExtensions
  {
    /// <summary>
    /// The order is the rank: small is 0, medium 1 and large 2, and any other kind gets index -1.
    /// </summary>
    private static readonly LootKind[] s_Treasures = 
      { LootKind.TreasureSmall, LootKind.TreasureMedium, LootKind.TreasureLarge };

    public static int GetTreasureIndex(this LootKind kind) => Array.IndexOf(s_Treasures, kind);

    /// <summary>
    /// Returns 3 whatever kind is given.
    /// </summary>
    public static int GetTreasuresCount(this LootKind kind) => s_Treasures.Length;

    public static bool CanUpgrade(this LootKind kind, int max)
    {
      int index = kind.GetTreasureIndex();
      // Non-treasure kinds fail. With max 2, small and medium can upgrade but large cannot.
      return index >= 0 && index < max;
    }

    public static bool CanDowngrade(this LootKind kind, int damage)
    {
      // Large (2) with damage 1 gives medium, while damage 3 gives -1 and fails. Non-treasures
      // start at -1, so they fail for any damage of 0 or more.
      int index = kind.GetTreasureIndex() - damage;
      return index >= 0;
    }

    public static LootKind UpgradeTreasure(this LootKind kind)
    {
      int index = kind.GetTreasureIndex();
      if (index >= 0) {
        return s_Treasures[index + 1];
      }
      // Non-treasure kinds throw.
      throw new InvalidOperationException();
    }

    public static LootKind DowngradeTreasure(this LootKind kind, int damage)
    {
      int index = kind.GetTreasureIndex() - damage;
      if (index >= 0) {
        return s_Treasures[index];
      }
      throw new InvalidOperationException();
    }

    public static bool IsTreasure(this LootKind kind) => kind.GetTreasureIndex() >= 0;

    public static bool IsContinuous(this AbilityKind kind)
    {
      switch (kind)
      {
        case AbilityKind.Continuous: return true;
        default: return false;
      }
    }

    public static PathCellOwner ToCellOwner(this HeroSide side)
    {
      switch (side)
      {
        case HeroSide.Enemy: return PathCellOwner.Enemy;
        case HeroSide.Player: return PathCellOwner.Player;
        default: throw new ArgumentException(nameof(side));
      }
    }

    public static HeroSide Opposite(this HeroSide side)
    {
      switch (side)
      {
        case HeroSide.Enemy: return HeroSide.Player;
        case HeroSide.Player: return HeroSide.Enemy;
        default: throw new ArgumentException(nameof(side));
      }
    }

    public static float Direction(this HeroSide side)
    {
      switch (side)
      {
        // Enemies move against the path direction, matching their start at the far end of the path
        // below.
        case HeroSide.Enemy: return -1f;
        case HeroSide.Player: return 1f;
        default: throw new ArgumentException(nameof(side));
      }
    }

    public static int InitialCellIndex(this HeroSide side, HeroesPath path)
    {
      switch (side)
      {
        case HeroSide.Enemy: return path.NumCells - 1;
        case HeroSide.Player: return 0;
        default: throw new ArgumentException(nameof(side));
      }
    }

    public static float InitialCoordinate(this HeroSide side, HeroesPath path)
    {
      switch (side)
      {
        case HeroSide.Enemy: return path.totalLength;
        case HeroSide.Player: return 0f;
        default: throw new ArgumentException(nameof(side));
      }
    }
  }
}

/*
 * An event raised from the cog task source under the name HeroSpawned. It carries a position that
 * is fixed at construction and exposed read-only.
 */
using UnityEngine;

using Galtenor.Engine.Events;

namespace Galtenor.Metagames.Heroes
{
  public class HeroSpawnEvent: Galtenor.Engine.Events.Event
  {
    private Vector3 taskFinalPosition;

    public HeroSpawnEvent(Vector3 taskFinalPosition): base(EventSource.CogTask, "HeroSpawned")
    {
      this.taskFinalPosition = taskFinalPosition;
    }

    public Vector3 TaskFinalPosition
    {
      get{ return taskFinalPosition; }
    }
  }
}

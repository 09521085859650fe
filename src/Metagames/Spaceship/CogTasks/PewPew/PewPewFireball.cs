/*
 * Holds one fireball's state: particles, transform, enemy target, shooter and shoot/remove flags,
 * a timer, and cannon and shot ids that default to -1.
 */
using UnityEngine;

using Galtenor.Engine.Audio;
using Galtenor.Tools;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
	public class PewPewFireball : MonoBehaviour
	{
		public ParticleSystem particles;
		public Transform myTransform;
		public EnemyDesc target;
		public bool shooterBall;
		public float timer;
		public bool toShoot = false;
		public bool toRemove = false;

	    public int cannonIndex = -1;
	    public int shootId = -1;
    }
}

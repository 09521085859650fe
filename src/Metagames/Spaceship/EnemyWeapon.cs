/*
 * Abstract pooled enemy weapon; subclasses deliver damage from a source to a target.
 */
using System;
using Galtenor.Tools;

using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	public abstract class EnemyWeapon : Recyclable {
		public abstract void Fire(Transform source, IFireTarget target, Int32 damage);
	}
}

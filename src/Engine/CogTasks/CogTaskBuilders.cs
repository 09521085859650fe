/*
 * Holds the fixed set of cog task builders, one instance each, created once when the class is
 * first used. The array order is the order in which CogTasksManager.RegisterBuilders receives
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;
using Galtenor.Metagames.Spaceship.CogTasks.Drones;
using Galtenor.Metagames.Spaceship.CogTasks.PewPew;
using Galtenor.Metagames.Spaceship.CogTasks.FireStorm;

namespace Galtenor.Engine.CogTasks
{
	public static class CogTaskBuilders
	{
		private static readonly ICogTaskBuilder[] c_Builders = new ICogTaskBuilder[]{
			new Galtenor.Metagames.Spaceship.CogTasks.Drones.Builder(),
			new Galtenor.Metagames.Spaceship.CogTasks.PewPew.Builder(),
            new Galtenor.Metagames.Spaceship.CogTasks.FireStorm.Builder(),
            new Galtenor.Metagames.Heroes.CogTasks.Constellation.Builder(),
            new Galtenor.Metagames.Heroes.CogTasks.Elemental.Builder(),
            new Galtenor.Metagames.Heroes.CogTasks.GolemSoul.Builder(),
            new Galtenor.Metagames.Heroes.CogTasks.Polygons.Builder()
		};

		/// <summary>
		/// Returns the array itself as a sequence, so every caller shares the same builder objects.
		/// </summary>
		public static IEnumerable<ICogTaskBuilder> All { get { return c_Builders; } }
	}

}

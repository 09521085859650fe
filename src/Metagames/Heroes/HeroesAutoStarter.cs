using UnityEngine;

using Galtenor.Engine.Metagames;
using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// Metagame starting sample - here you can see how to start metagame in your scene
	/// </summary>
	public class HeroesAutoStarter : AutoMetagameStarter
	{
		/// <summary>
		/// Set in the inspector and passed unchanged to the metagame on launch.
		/// </summary>
		public HeroesLaunchParams launchParams;

		/// <summary>
		// starting metagame
		/// </summary>
		protected override void Launch(Galtenor.Engine.GaltenorEnvironment env, MetagameKind kind)
		{
			// The metagame kind comes from the base starter; only the launch parameters are
			// supplied here.
			env.MetagamesManager.Launch(kind, this.launchParams);
		}
	}
}

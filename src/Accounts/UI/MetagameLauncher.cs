/*
 * Forwards a launch of its configured metagame kind to the assigned user menu controller.
 */
using Galtenor.Engine.Metagames;
using UnityEngine;

namespace Accounts.UI
{ 
	public class MetagameLauncher : MonoBehaviour
	{
        public UserMenuController userMenuController;
		public MetagameKind kind;

		public void Launch()
		{
			userMenuController.LaunchMetagame(kind);
		}

	}
}

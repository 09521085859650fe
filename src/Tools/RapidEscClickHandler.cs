using System;
using Galtenor.Engine;
using Galtenor.Engine.Input;
using UnityEngine;
using UnityEngine.Events;

namespace Galtenor.Tools
{
	/**
	 * Executes some code when the ESC button is clicked a certain number of times in a fast way.
	 */
	public class RapidEscClickHandler : MonoBehaviour, IFilteredListener, IInputBackListener
	{
		/* -- rapid esc click -- */
		[Header("Rapid Esc Click")]
		public bool supportRapidClick = true;
		public float rapidClickTime = 1.0f;
		public int rapidClicksCount = 3;
		public UnityEvent evtRapidClick;
		public event Action RapidClick;

		/* -- single esc click -- */
		[Header("Single Esc Click")]
		public bool supportEscapeButton = true;
		public UnityEvent evtSingleClick;
		public event Action SingleClick;

		/* -- options -- */
		[Header("Options")]
		public bool disableForStoreBuilds = true;

		private float rapidClickTimeStart = -1;
		private int rapidClickCounter = 0;

		void Start()
		{
			if (disableForStoreBuilds && !Debug.isDebugBuild)
			{
				// With store builds excluded, no listener is registered, so OnBackClick never
				// runs.
				supportRapidClick = false;
				// Don't mess with the Input system (not necessary).
			}
			else
			{
				Init();
			}
		}

		private void Init()
		{
			InputController.Instance.AddListener(this);
			InputController.Instance.AddFiltersException(this);
		}

		private void HandleRapid()
		{
			// ---- Unity Event ----
			if (evtRapidClick != null)
				evtRapidClick.Invoke();

			// ---- Event ----
			if (RapidClick != null)
				RapidClick();
		}

		private void HandleSingle()
		{
			// ---- Unity Event ----
			if (evtSingleClick != null)
				evtSingleClick.Invoke();

			// ---- Event ----
			if (SingleClick != null)
				SingleClick();
		}

		#region IInputBackListener Members
		public void OnBackClick()
		{
			// only handle rapid click if that functionality is enabled
			if (supportRapidClick)
			{
				if (rapidClickCounter == 0)
				{
					rapidClickTimeStart = Time.timeSinceLevelLoad;
					// The first press starts the window and is also passed on as a single press
					// below.
					++rapidClickCounter;
				}
				else
				{
					float t = Time.timeSinceLevelLoad - rapidClickTimeStart;
					// The window is measured from the first press. With a 1.0 s window and a count
					// of 3, presses at 0, 0.4 and 0.8 s fire the rapid action.
					if (t < rapidClickTime)
					{
						++rapidClickCounter;
						if (rapidClickCounter >= rapidClicksCount)
						{
							HandleRapid();
							// The counter is not reset here, so each further press inside the
							// window fires the rapid action again.
							return;
						}
					}
					else
					{
						// restart
						rapidClickCounter = 0;
					}
				}
			}

			// only handle single ESC if that functionality is enabled
			if (supportEscapeButton)
			{
				HandleSingle();
			}
		}
		#endregion
	}
}

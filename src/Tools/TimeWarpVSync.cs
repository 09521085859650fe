/*
 * Sets a minimum vsync count through a native OVRPlugin call. The call is made once just after
 * start and again with VSYNC_60FPS when the object is destroyed.
 */
using System.Runtime.InteropServices;
using UnityEngine;


namespace Galtenor.Tools {
	public class TimeWarpVSync : MonoBehaviour
	{
		const float firstSetDelay = 0.01666f;

		public enum VsyncMode
		{
			VSYNC_60FPS = 1,
			VSYNC_30FPS = 2,
			VSYNC_20FPS = 3,
		};

		[DllImport("OVRPlugin", EntryPoint = "OVR_TW_SetMinimumVsyncs")]
		private static extern void OVR_TW_SetMinimumVsyncs(VsyncMode mode);

		public VsyncMode targetFrameRate = VsyncMode.VSYNC_30FPS;

		void Start()
		{
			// Invoke finds the method by name, so renaming UpdateVSyncMode silently stops this
			// first call.
			Invoke("UpdateVSyncMode", firstSetDelay);
		}

		void OnDestroy()
		{
			targetFrameRate = VsyncMode.VSYNC_60FPS;

			UpdateVSyncMode();
		}

		void UpdateVSyncMode()
		{
			OVR_TW_SetMinimumVsyncs(targetFrameRate);
		}
	}
}

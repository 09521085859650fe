/*
 * Returns a device id kept in PlayerPrefs, generating and saving a new GUID string when none is
 * stored or the stored value is empty; later calls return that same value.
 */
using UnityEngine;

namespace Galtenor.Engine
{
	public static class SystemTools
	{
		private const string c_DeviceId_Key = "Galtenor.Engine.DeviceId";

		public static string GetDeviceId()
		{
			var guid = PlayerPrefs.GetString(c_DeviceId_Key);
			if (string.IsNullOrEmpty(guid))
			{
				guid = System.Guid.NewGuid().ToString();
				PlayerPrefs.SetString(c_DeviceId_Key, guid);
			}

			return guid;
		}
	}
}

/*
 * Holds the single shared localization state: the environment's language info and the strings
 * provider built from it. Instance creates it lazily from
 * EnvironmentInfo.Acquire().GetLanguageInfo(), and Close clears the shared reference so the next
 * access builds a fresh manager.
 */
using Galtenor.Engine;
using Galtenor.Localization;
using UnityEngine;

namespace Galtenor.Localization
{
	public class LocaleManager
	{
		private IEnvironmentInfo envInfo;
		private IStringsProvider stringsProvider;

		private LocaleManager(IEnvironmentInfo envInfo)
		{
			if (instance != null)
			{
				throw new System.InvalidOperationException("already instantiated");
			}
			this.envInfo = envInfo;
			try
			{
				stringsProvider = new StringsProvider(envInfo);
			}
			catch (StringsProvider.ParseStringsException e)
			{
				Debug.LogException(e);
				stringsProvider = new DummyStringsProvider();
			}

			instance = this;
		}

		private static LocaleManager instance = null;

		public static LocaleManager Instance
		{
			get
			{
				return GetInstance();
			}
		}

		public IStringsProvider StringsProvider { get { return stringsProvider; } }
		public IEnvironmentInfo EnvironmentInfo { get { return envInfo; } }

		private static LocaleManager GetInstance()
		{
			if (instance == null)
			{
				instance = new LocaleManager(Galtenor.Engine.EnvironmentInfo.Acquire().GetLanguageInfo());
			}
			return instance;
		}

		public void Close()
		{
			// Clears the shared reference only while this object is still the current instance, so
			// closing an older manager leaves a newer one in place.
			if (ReferenceEquals(this, instance))
			{
				instance = null;
			}
		}
	}
}

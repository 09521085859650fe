/*
 * Describes the running environment as one shared instance: platform, device, input type, language
 * and a set of string tags. The private constructor sets fixed Daydream values and then derives
 * the tags from them, so both are settled before Acquire hands the instance out. GetLanguageInfo
 * and the startup log read from an optional proxy with its own values when one is set, and from
 * this instance otherwise.
 */
using System;
using System.Collections.Generic;
using Galtenor.Localization;
using UnityEngine;

namespace Galtenor.Engine
{
	public class EnvironmentInfo : IEnvironmentInfo
	{
		private ProxyEnvInfo proxyEnvInfo;
		private string galtenorLanguage = "en-us";
		private GaltenorPlatform galtenorPlatform = GaltenorPlatform.Unknown;
		private GaltenorDevice galtenorDevice = GaltenorDevice.Unknown;
		private GaltenorInputType galtenorInputType = GaltenorInputType.Unknown;
		private HashSet<string> tags = new HashSet<string>();

		private EnvironmentInfo()
		{
			DetectPlatform();
			// FillTags reads Platform, Device and InputType, so it has to follow DetectPlatform or
			// every tag would be Unknown.
			FillTags(this, tags);
		}

		private static EnvironmentInfo s_Instance = null;

		/// <summary>
		/// Creates the instance on the first call only; later calls return the same object, and
		/// every call logs its values unless silent is true.
		/// </summary>
		public static EnvironmentInfo Acquire(bool silent = false)
		{
			if (s_Instance == null)
			{
				s_Instance = new EnvironmentInfo();
			}

			if (!silent)
			{
				s_Instance.Verbose();
			}

			return s_Instance;
		}

		public IEnvironmentInfo GetLanguageInfo()
		{
			return proxyEnvInfo ?? (IEnvironmentInfo) this;
		}

		public GaltenorPlatform Platform { get { return galtenorPlatform; } }
		public GaltenorDevice Device { get { return galtenorDevice; } }
		public GaltenorInputType InputType { get { return galtenorInputType; } }
		public string Language { get { return galtenorLanguage; } }

		public bool HasTag(string tag)
		{
			return tags.Contains(tag);
		}

		public bool LanguageEquals(string lang)
		{
			// Ordinal, case-sensitive comparison: with the default "en-us", passing "en-US"
			// returns false.
			return string.Equals(galtenorLanguage, lang);
		}

		public IEnumerable<string> Tags { get { return tags; } }

		private void DetectPlatform()
		{
			galtenorPlatform = GaltenorPlatform.AndroidDaydream;
			galtenorDevice = GaltenorDevice.Daydream;
			galtenorInputType = GaltenorInputType.DaydreamController;
		}

		private void Verbose()
		{
			var info = proxyEnvInfo ?? (IEnvironmentInfo) this;
			Debug.LogFormat("GaltenorEnvironment: language={0} platform={1} device={2} input={3}",
				info.Language,
				info.Platform,
				info.Device,
				info.InputType);
		}

		/// <summary>
		/// With the values set by DetectPlatform the tags become "AndroidDaydream", "Daydream",
		/// "DaydreamController" and "Android"; the HashSet drops any repeats.
		/// </summary>
		private void FillTags(IEnvironmentInfo envInfo, HashSet<string> tags)
		{
			tags.Add(envInfo.Platform.ToString());
			tags.Add(envInfo.Device.ToString());
			tags.Add(envInfo.InputType.ToString());
			AddBuildPlatformTag();
		}

		private void AddBuildPlatformTag()
		{
            tags.Add("Android");
		}

		/// <summary>
		/// Settable implementation of the same interface with its own tag set; HasTag and
		/// LanguageEquals use the same exact, case-sensitive matching as the outer class.
		/// </summary>
		private class ProxyEnvInfo : IEnvironmentInfo
		{
			public string Language { get; set; }
			public GaltenorPlatform Platform { get; set; }
			public GaltenorDevice Device { get; set; }
			public GaltenorInputType InputType { get; set; }
			public HashSet<string> tags = new HashSet<string>();

			public bool HasTag(string tag)
			{
				return tags.Contains(tag);
			}

			public bool LanguageEquals(string lang)
			{
				return string.Equals(Language, lang);
			}

			public IEnumerable<string> Tags { get { return tags; } }
		}
	}
}

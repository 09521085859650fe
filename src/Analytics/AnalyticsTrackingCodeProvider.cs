/*
 * Picks the analytics tracking code for a runtime platform from entries set on the component. The
 * interface method returns null at once when the entry array is missing or empty, without looking
 * at defaultTrackingCode. Otherwise GetCode walks the entries that list the platform, in array
 * order, and returns the code of the first one whose name matches the single recognised name, or
 * else the default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Analytics {
    public class AnalyticsTrackingCodeProvider : MonoBehaviour, IGoogleAnalyticsTrackingCodeProvider {

        [Serializable]
        public class TrackingCodeDesc {
            public string name;
            public RuntimePlatform[] platforms;
            public string trackingCode;
        }

        public TrackingCodeDesc[] trackingCodes;
        public string defaultTrackingCode;

        string IGoogleAnalyticsTrackingCodeProvider.GetTrackingCode(RuntimePlatform platform) {
            if (trackingCodes == null || trackingCodes.Length <= 0)
                return null;

            return GetCode(platform);
        }

        /// <summary>
        /// Lazily yields each entry whose platform list contains the platform, once per entry even
        /// if the platform is listed twice.
        /// </summary>
        private IEnumerable<TrackingCodeDesc> GetPlatformCodes(RuntimePlatform platform) {
            foreach (var tcd in trackingCodes) {
                if (tcd.platforms == null || tcd.platforms.Length <= 0)
                    continue;

                foreach (var plat in tcd.platforms) {
                    if (plat == platform) {
                        yield return tcd;
                        break;
                    }
                }
            }
        }

        private string GetCode(RuntimePlatform platform) {
            foreach (var cd in GetPlatformCodes(platform)) {
                switch (cd.name) {
                    case "PlayMarketGvr":
                        return cd.trackingCode;
                }
            }
            // A blank default becomes null, so callers get null for both a missing and an empty
            // default.
            return string.IsNullOrEmpty(defaultTrackingCode) ? null : defaultTrackingCode;
        }
    }


}

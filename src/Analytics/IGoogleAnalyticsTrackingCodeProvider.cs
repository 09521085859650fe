using UnityEngine;

namespace Galtenor.Analytics {
    /// <summary>
    /// The Google Analytics tracking code for a platform, or null when there is none.
    /// </summary>
    public interface IGoogleAnalyticsTrackingCodeProvider {
        string GetTrackingCode(RuntimePlatform platform);
    }
}

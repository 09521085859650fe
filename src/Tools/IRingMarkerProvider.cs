using UnityEngine;

namespace Galtenor.Tools
{
    /// <summary>
    /// Where the ring marker flies to, and who hears that the camera found it.
    /// </summary>
    public interface IRingMarkerProvider
    {
        Vector3 GetMarkerPosition();
        Vector3 GetMarkerScale();
        Quaternion GetMarkerRotation();
        void OnTrackingComplete();
    }
}

using UnityEngine;

namespace Galtenor.Engine.Input.Cursor
{
    /// <summary>
    /// The VR camera rig that IVrCameraBehaviour plugins receive in their Awake.
    /// </summary>
    public class VrCameraController : MonoBehaviour
    {
    }
}

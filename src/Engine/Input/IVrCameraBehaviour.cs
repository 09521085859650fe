/*
 * Unity-style lifecycle hooks for logic driven by a VrCameraController.
 */
using Galtenor.Engine.Input.Cursor;

namespace Galtenor.Engine.Input
{
    public interface IVrCameraBehaviour
    {
        void Awake(VrCameraController controller);

        void Start();

        void Update();

        void OnDestroy();
    }
}

// Stand-in for Google VR's GvrController: no controller is connected, so it reports a neutral orientation and no recentering.
using UnityEngine;

public class GvrController : MonoBehaviour
{
    public static Quaternion Orientation
    {
        get { return Quaternion.identity; }
    }

    public static bool Recentered
    {
        get { return false; }
    }
}

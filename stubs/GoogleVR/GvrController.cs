// Stand-in for Google VR's GvrController: no controller is connected, so it reports the orientation set here (neutral unless a host turns it) and no recentering.
using UnityEngine;

public class GvrController : MonoBehaviour
{
    public static Quaternion Orientation { get; set; } = Quaternion.identity;

    public static bool Recentered
    {
        get { return false; }
    }
}

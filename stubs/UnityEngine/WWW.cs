// Stand-in for UnityEngine.WWW: there is no network here, so every request is done at once and failed.
namespace UnityEngine
{
    public class WWW
    {
        public WWW(string url)
        {
        }

        public string error
        {
            get { return "No network in the Unity stand-in"; }
        }
    }
}

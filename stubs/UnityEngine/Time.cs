// Stand-in for UnityEngine.Time (Unity's frame clock), on the fixed frame step of Host.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime
        {
            get { return Host.FrameStep; }
        }

        public static float time
        {
            get { return (float)Host.Now; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(Host.Now - Host.LevelStart); }
        }

        // No wall clock here: real time runs with the frames too.
        public static float realtimeSinceStartup
        {
            get { return (float)Host.Now; }
        }
    }
}

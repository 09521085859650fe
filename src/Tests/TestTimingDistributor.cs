/*
 * Visualises a TimingDistributor. On Start and after every inspector change, it recomputes the
 * overlapping timelines and builds a label for each from its state at normalizedTimer. OnGUI draws
 * the global bar, a marker for the current time and one box per timeline placed by its start and
 * end.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Tests
{
    public class TestTimingDistributor: MonoBehaviour
    {
        [Range(0f,1f)]
        public float normalizedTimer;

        public int numTimelines = 3;
        public float overlapFactor = 0.5f;
        public float globalTimeInterval = 5f;

        string[] strs;
        
        TimingDistributor td = new TimingDistributor(16);

        void Start()
        {
            OnValidate();
        }

        void OnValidate()
        {
            td.DistributeOverlapped(numTimelines, overlapFactor, globalTimeInterval);
            // The label array is reallocated only when it must grow; shrinking numTimelines keeps
            // the larger array.
            if (strs == null || strs.Length < numTimelines)
            {
                strs = new string[numTimelines];
            }
            float timer = normalizedTimer * td.GlobalTimeInterval;
            for (int i = 0; i < numTimelines; ++i)
            {               
                float f;
                var s = td.StateFor(i, timer, out f);
                // The percentage relates the returned time to one timeline's length; for example
                // 1.5 s of a 3 s interval shows 50%.
                strs[i] = string.Format("{0:0.00}%\n{1:0.0}sec\n{2}", (f / td.SingleTimeInterval) * 100, f, s.ToString());
            }
        }

        void OnGUI()
        {
            float x = 20, xw = Screen.width - x * 2;

            float y = 60;
            float yh = (Screen.height - 100) / numTimelines;

            GUI.Box(Rect.MinMaxRect(x, 10, xw + x, 40),
                "Global Timeline"
                );

            // Converts the bar width to pixels per second; with a 1000 pixel wide screen and a 5
            // second interval, the 960 pixel bar becomes 192 pixels per second.
            xw /= td.GlobalTimeInterval;
            float t = normalizedTimer * td.GlobalTimeInterval;
            float tx = Mathf.Clamp(t, 0f, td.GlobalTimeInterval);
            float tx2 = x + tx * xw;
            GUI.Box(Rect.MinMaxRect(tx2 - 5, 40, tx2 + 5, 50),
                string.Empty);

            for (int i = 0; i < numTimelines; ++i)
            {
                var tim = td[i];
                float bx = x + tim.start * xw, bx2 = x + tim.end * xw;
                GUI.Box(Rect.MinMaxRect(bx, y + 10, bx2, y + yh - 10),
                    strs[i]
                    );
                y += yh;
            }
        }
    }

}

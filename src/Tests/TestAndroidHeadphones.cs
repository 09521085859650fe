/*
 * Shows the headphone detector's readings in a TextMesh, refreshing once per second, or a NOT
 * SUPPORTED label when the detector has already reported an error.
 */
using System.Collections;
using UnityEngine;

namespace Tests
{
    public class TestAndroidHeadphones: MonoBehaviour
    {
        public AndroidHeadphoneDetector headphoneDetector;
        public TextMesh headphonesText;

        void Start()
        {
            // Relies on the detector's Awake having run its initial lookup and poll before this
            // Start.
            if (headphoneDetector.IsFeatureSupported)
            {
                StartCoroutine(Cycle());
            }
            else
            {
                headphonesText.text = "NOT SUPPORTED";
            }
        }

        IEnumerator Cycle()
        {
            while (true)
            {
                UpdateText();
                yield return new WaitForSeconds(1f);
            }
        }

        void UpdateText()
        {
            headphonesText.text = string.Format(
                "volume: {0}\nwired headphones: {1}\nbluetooth headphones: {2}\nany plugged: {3}",
                headphoneDetector.Volume,
                headphoneDetector.WiredHeadsetState,
                headphoneDetector.BluetoothHeadsetState,
                headphoneDetector.AnyHeadsetPlugged
                );
        }
    }
}

/*
 * Holds Unity references to the ID and address input fields and the next button, plus a report
 * interval that starts at 60.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Engine.Research.UI
{
    public class SettingsController : MonoBehaviour
    {
        [Header("References")]
        public InputField idInput = null; //ID Input
        public InputField addressInput = null; //Address Input
        public Button nextButton = null; //next button

        [Header("Settings")]
        public int reportInterval = 60;
    }
}

/*
 * On Start, fills a UI Text with the styled localized string, taking the Text from the same
 * GameObject when none is assigned, and logs an error when none is found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Localization.Tools
{
    public class UiTextLocalizer : MonoBehaviour
    {
        [Tooltip("Leave empty to let it take component in runtime")]
        public Text uiText;
        
        public LocalizedString text;

        void Start()
        {
            if (uiText == null)
            {
                uiText = GetComponent<Text>();
            }
            if (uiText != null)
            {
                // The implicit string conversion looks the text up once, here at Start.
                uiText.text = text;
            }
            else
            {
                Debug.LogError("UiTextLocalazer: uiText component not found");
            }
        }
    }
}

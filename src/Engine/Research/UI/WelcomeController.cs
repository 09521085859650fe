/*
 * Holds the welcome screen's message Text, the message strings edited in the Inspector (new
 * session, tablet new session, resumed session, and one text per game), the done button, and
 * labels used to show minutes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Engine.Research.UI
{
    public class WelcomeController : MonoBehaviour
    {
        public Text textMessage = null;

        [Header("Message texts")]
        [TextArea]
        public string textNewSession = null;
        [TextArea]
        public string textNewSessionTablet = null;
        [TextArea]
        public string textResumedSession = null;
        public string textGameStardust = null;
        public string textGameHeroes = null;

                                    
        [Header("Done Button")]
        public Button btnDone = null;
                
        [Header("Minutes")]
        public string[] minutes = new string[10];
        public string lessOneMinute = string.Empty;
    }
}

/*
 * Holds the Unity references that the research popups use: a canvas group for the popup root,
 * popup objects for game over, next level and time-outs, the next-game button with its animation
 * source point, groups of upgrade, replay and next-game buttons, and a store view with its
 * provider tag and title. Instance is a static accessor over s_Instance, which starts null.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Primitives;
using Galtenor.UI;
using Galtenor.UI.Store;
using UnityEngine;

namespace Galtenor.Engine.Research.UI
{
    public class ResearchPopupController : MonoBehaviour
    {
        private static ResearchPopupController s_Instance = null;
        /// <summary>
        /// Read-only and returns null until s_Instance is assigned.
        /// </summary>
        public static ResearchPopupController Instance { get { return s_Instance; } }

        [Header("Popups")]
        public CanvasGroup popupsRoot = null;
        public GameObject popupGameOver = null;
        public GameObject popupNextLevel = null;
        public GameObject popupGameTimeOut = null;
        public GameObject popupSessionTimeOut = null;
        public GameObject popupSessionTimeOutTablet = null;

        [Header("Next Game Btn")]
        public Transform popupNextGameBtnAnimSourcePos = null;
        public GameObject popupNextGameBtn = null;
        public SimpleButton nextGameButton = null;
        public SimpleButton sessionOverButton = null;

        [Header("Buttons")]
        public SimpleButton[] btnsUpgrades = null;
        public SimpleButton[] btnsReplay = null;
        public SimpleButton[] btnsNextGame = null;        

        [Header("Store")]
        public StoreView store = null;
        public string storeProviderTag = null;
        public string storeTitle = null;
    }
}

/*
 * Debug panel that shows the in-game currency balance and lets a typed positive amount be added as
 * income. When editorOnly is set, it destroys itself on any platform other than the Windows or
 * macOS editor. At start it makes sure an EventSystem exists. It then waits for the environment to
 * be ready before polling the balance once a second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Engine;
using UnityEngine.EventSystems;

namespace Galtenor.Engine.Purchases
{
    public class BanksterController : MonoBehaviour
    {
        public Text textMoneyAmount;
        public InputField inputMoneyToAdd;

        PurchasesManager purchMgr;
        
        public bool editorOnly = true;
        
        /// <summary>
        /// Destroy removes the whole GameObject, so on a device build with editorOnly set the panel
        /// disappears at start.
        /// </summary>
        private bool CanLaunch()
        {
            if (editorOnly)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.WindowsEditor:
                    case RuntimePlatform.OSXEditor:
                        return true;
                        
                    default:
                        Destroy(gameObject);
                        return false;
                }
            }
            else 
                return true;
        }
        
        void Start()
        {
            if (!CanLaunch()) return;
            
            StartCoroutine(CheckEventSystemPresents());
            if (GaltenorEnvironment.Current.IsReady)
                OnEnvironmentReady();
            else
                GaltenorEnvironment.Current.Ready += OnEnvironmentReady;
        }

        /// <summary>
        /// Unsubscribes first so this handler runs only once; purchMgr is set here, before any
        /// balance is read.
        /// </summary>
        void OnEnvironmentReady()
        {
            GaltenorEnvironment.Current.Ready -= OnEnvironmentReady;

            purchMgr = GaltenorEnvironment.Current.PurchasesManager;
            UpdateMoneyAmountText();
            StartCoroutine(UpdateMoney());
        }
        
        /// <summary>
        /// After a 0.2-second delay, builds an EventSystem with a standalone input module if the
        /// scene has none; touch input is added only when editorOnly is off.
        /// </summary>
        IEnumerator CheckEventSystemPresents()
        {
            yield return new WaitForSeconds(0.2f);
            
            var evtSystem = FindObjectOfType<EventSystem>();

            if (evtSystem == null)
            {
                GameObject go = new GameObject("EventSystem");
                go.AddComponent<EventSystem>();
                go.AddComponent<StandaloneInputModule>();
                if(!editorOnly)
                    go.AddComponent<TouchInputModule>();
            }
        }
        
        /// <summary>
        /// Starting at -1 makes the first read update the text, unless the balance itself is -1.
        /// </summary>
        int lastAmount = -1;
        IEnumerator UpdateMoney()
        {
            // One WaitForSeconds instance is reused for every one-second tick of this endless
            // loop.
            var wait = new WaitForSeconds(1);
            while (true)
            {
                yield return wait;

                UpdateMoneyAmountText();
            }
        }

        void UpdateMoneyAmountText()
        {
            int currAmount = purchMgr.GetIngameCurrencyAmount();
            if (lastAmount != currAmount)
            {
                textMoneyAmount.text = currAmount.ToString();
                lastAmount = currAmount;
            }
        }

        /// <summary>
        /// Text that isn't an integer is ignored, as are zero and negative amounts; for example,
        /// "250" adds 250 through TakeIncome.
        /// </summary>
        public void OnInputEnter()
        {
            string strAmount = inputMoneyToAdd.text;
            int amount;
            if (int.TryParse(strAmount, out amount) && amount > 0)
            {
                purchMgr.TakeIncome("Bankster", "FederalReserveSystem.Print", new MoneyAmount(amount), TransactionDone);
            }
        }    

        /// <summary>
        /// Refreshes the balance and clears the input whatever the transaction result is.
        /// </summary>
        void TransactionDone(string itemId, int money, PurchasesManager.TransactionResult result, object context)
        {
            UpdateMoneyAmountText();
            inputMoneyToAdd.text = string.Empty;
        }
    }
}

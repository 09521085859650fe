/*
 * Connects the Heroes portal in the Prinoza scene to its levels panel. Init parses the account's
 * Heroes metagame data and gives it to the levels panel, with the controller as audio provider. It
 * sets up the portal button and routes a portal click to open the panel, and each level button's
 * selection to controller.LoadHeroes. After a successful purchase, ChangePanels hides the buy
 * panel, waits half a second and shows the levels panel.
 */
using Galtenor.Engine;
using Galtenor.Engine.Input;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Purchases;
using Galtenor.Metagames.Heroes;
using Galtenor.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Prinoza
{
    public class HeroesPortalController : MonoBehaviour 
    {
        [Header("References")]
        public HeroesBuyPanel buyPanel;
        public HeroesLevelsPanel levelsPanel;
        public PrinozaPortalButton portalButton;
        
        bool isHeroesBought = false;
        PrinozaController controller;

        public void Init(PrinozaController controller, MetagameScoreManager scoreManager)
        {
            this.controller = controller;

            var metaParser = new HeroesDataParser();            
            var dataMan = new MetagameDataManager(
                GaltenorEnvironment.Current.Account,
                MetagameKind.Heroes,
                metaParser            
            );
            dataMan.Parse();

            isHeroesBought = true;

            // Reads metaParser.Data after dataMan.Parse() has run; the controller is passed as the
            // panel's IAudioProvider.
            levelsPanel.Init(metaParser.Data, controller);

            portalButton.Init(controller, scoreManager);
            portalButton.button.Click += OnClickPortal;

            foreach(var iBtn in levelsPanel.levelButtons)
            {
                iBtn.SelectLevel += OnLevelSelected;
            }
        }

        void OnHeroesBought(PurchasesManager.TransactionResult result)
        {
            // Any result other than Succeeded leaves isHeroesBought false and the panels
            // unchanged.
            bool bought = result == PurchasesManager.TransactionResult.Succeeded;
            isHeroesBought = bought;

            if(bought)
            {
                StartCoroutine(ChangePanels());
            }
        }

        IEnumerator ChangePanels()
        {
            yield return buyPanel.Hide();

            yield return new WaitForSeconds(0.5f);

            yield return levelsPanel.Show();
        }

        void OnClickPortal(SimpleButton btn)
        {
            levelsPanel.Show();
        }

        void OnLevelSelected(int index)
        {
            controller.LoadHeroes(index);
        }
    }
}

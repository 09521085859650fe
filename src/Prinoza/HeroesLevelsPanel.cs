/*
 * Pages through the Heroes level buttons, one fixed-size page at a time, marking each level open,
 * new or closed from the saved count of opened levels. Init takes the total from the level manager
 * prefab and wires audio. Show resets to page 0 and registers for swipes, and Hide unregisters.
 * Arrow buttons and swipes step the page, and FillPage clamps it, toggles the arrows and fills or
 * hides each button. Init must run before the panel is shown, since FillPage reads heroesData and
 * the totals.
 */
using Galtenor.UI;
using Galtenor.Engine.Input;
using Galtenor.Metagames.Heroes;
using UnityEngine;
using Galtenor.Engine.Audio;

namespace Galtenor.Prinoza
{
	public class HeroesLevelsPanel : GuiAnim.FadeablePanel, IFilteredListener, IInputSwipeListener
	{
        [Header("References")]
		public HeroesLevelButton[] levelButtons;
		public SimpleUiButton buttonLeft;
		public SimpleUiButton buttonRight;
		public SimpleUiButton buttonClose;
        public HeroesLevelManager levelManagerPrefab;

        [Header("Sprites")]
        public HeroesLevelButton.StateDefinition[] buttonStates;

        private int currentPage;
        private int levelsTotal;
        private int pagesTotal;

        HeroesDataParser.HeroesMetagameData heroesData;

        private void Start()
        {
            buttonLeft.Click += PrevPage;
            buttonRight.Click += NextPage;
            buttonClose.Click += (btn) =>
                {
                    Hide();
                };

            // Hooks the buttons first and then deactivates the object, so the panel starts hidden.
            gameObject.SetActive(false);
        }

        public void Init(HeroesDataParser.HeroesMetagameData heroesData, IAudioProvider audioProvider)
        {
            this.heroesData = heroesData;

            // Example: 10 levels with 4 buttons gives ceil(2.5) - 1 = 2, so pages 0 to 2.
            levelsTotal = levelManagerPrefab.levels.Length;
            // Level count comes from the prefab, not from saved data. pagesTotal is the last page's
            // index.
            pagesTotal = Mathf.CeilToInt((float)levelsTotal / levelButtons.Length) - 1;

            buttonLeft.SetAudioProvider(audioProvider);            
            buttonRight.SetAudioProvider(audioProvider);            
            buttonClose.SetAudioProvider(audioProvider);

            foreach(var btn in levelButtons)
            {
                btn.Button.SetAudioProvider(audioProvider);
            }
            
            Init();
        }

        protected override void OnShow()
        {
            InputController.Instance.AddListener(this);
            FillPage(0);
        }

        protected override void OnHide()
        {
            InputController.Instance.RemoveListener(this);
        }

        /// <summary>
        /// Touches only the arrow and close buttons; the level buttons are left as they are.
        /// </summary>
        protected override void SetButtonsEnabled(bool value)
        {
            buttonLeft.IsInteractable = value;
            buttonRight.IsInteractable = value;
            buttonClose.IsInteractable = value;
        }

        /// <summary>
        /// The increment may overshoot, but FillPage clamps currentPage back, so swiping past the
        /// last page stays on it.
        /// </summary>
        private void NextPage(SimpleButton btn = null)
        {
            FillPage(++currentPage);
        }

        private void PrevPage(SimpleButton btn = null)
        {
            FillPage(--currentPage);
        }

        private void FillPage(int page = 0)
        {
            currentPage = Mathf.Clamp(page, 0, pagesTotal);

            buttonLeft.gameObject.SetActive(currentPage > 0);
            buttonRight.gameObject.SetActive(currentPage < pagesTotal);

            for (int i = 0; i < levelButtons.Length; i++)
            {
                var btn = levelButtons[i];
                int levelIndex = i;

                // Example: with 4 buttons on page 2, button 1 shows level index 9, labelled 10.
                if (currentPage > 0)
                {
                    levelIndex += currentPage * levelButtons.Length;
                }

                if(levelIndex < levelsTotal)
                {
                    btn.gameObject.SetActive(true);

                    // Indices below LevelsOpened are open, the one equal to it is new, and higher
                    // ones are closed. With LevelsOpened 3, indices 0 to 2 are open, 3 is new and
                    // 4 and up are closed.
                    var state = HeroesLevelButton.State.Open;
                    if (levelIndex > heroesData.LevelsOpened)
                    {
                        state = HeroesLevelButton.State.Closed;
                    }
                    else if (levelIndex == heroesData.LevelsOpened)
                    {
                        state = HeroesLevelButton.State.New;                      
                    }

                    // Only open levels read saved level data; new and closed levels show a score
                    // of 0.
                    int score = state == HeroesLevelButton.State.Open ? heroesData.GetLevelData(levelIndex).Score : 0;

                    btn.Fill(levelIndex + 1, score, GetStateDef(state));
                }
                else
                {
                    // Slots past the last level are hidden, as on a final page with fewer levels
                    // than buttons.
                    btn.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Linear search for the first definition with that state, or null if none matches.
        /// </summary>
        private HeroesLevelButton.StateDefinition GetStateDef(HeroesLevelButton.State state)
        {
            foreach (var def in buttonStates)
            {
                if (def.state == state)
                {
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// A left swipe goes to the previous page and a right swipe to the next.
        /// </summary>
        public void OnSwipeLeft()
        {
            PrevPage();
        }

        public void OnSwipeRight()
        {
            NextPage();
        }

        public void OnSwipeUp()
        {
        }

        public void OnSwipeDown()
        {
        }
    }
}

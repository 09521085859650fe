/*
 * Level-select button. Fill shows the level number and score and applies the state's background
 * sprites. Hovering reveals a score panel and leaving hides it again. Clicking raises SelectLevel
 * with the zero-based level index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using Galtenor.UI;
using Galtenor.Engine.Audio;

namespace Galtenor.Prinoza {
	public class HeroesLevelButton : MonoBehaviour {
		
		public event Action<int> SelectLevel;

		[Serializable]
		public class StateDefinition {
			public State state;
			public Sprite back;
			public Sprite backOver;
		}

		public Text numTextField;
		public Text scoreTextField;

		public RectTransform scorePanel;

		private int levelIndex;

		public enum State {
			Open,
			Closed,
			New
		}

		private Image backImage;
		private SimpleUiButton button;
		public SimpleUiButton Button
		{
			get { return button; }
		}

		void Awake() {
			backImage = GetComponent<Image>();
			button = GetComponent<SimpleUiButton>();
			button.Out += OnOut;
			button.Over += OnOver;
			button.Click += OnClick;

			scorePanel.gameObject.SetActive(false);
		}

		public void Fill(int level, int score, StateDefinition stateDef) {
			// Levels come in one-based and are stored zero-based: Fill(3, …) makes a click report
			// 2.
			levelIndex = level - 1;

            numTextField.text = level.ToString();
			scoreTextField.text = score.ToString();
			backImage.sprite = stateDef.back;
			// spriteState is a struct, so it is copied, changed and assigned back; changing the
			// copy alone would have no effect.
			var st = button.uiButton.spriteState;
			st.highlightedSprite = stateDef.backOver;
			button.uiButton.spriteState = st;

			// Closed levels can't be clicked and hide their number; Open and New differ only in
			// their sprites.
			button.IsInteractable = stateDef.state != State.Closed;
			numTextField.gameObject.SetActive(stateDef.state != State.Closed);
		}

		void OnClick(SimpleButton btn) {
			if (SelectLevel != null)
				SelectLevel(levelIndex);
		}

		void OnOut(SimpleButton btn) {
			scorePanel.gameObject.SetActive(false);
		}

		void OnOver(SimpleButton btn) {
			scorePanel.gameObject.SetActive(true);
		}
	}
}

/*
 * Marks a spot where a tutorial hint of a given type appears. ShowHint spawns a TutorialHint from
 * the pool, using the hint type as the index, and shows the localized text under this transform.
 * Init must supply the pool first, or ShowHint does nothing.
 */
using UnityEngine;
using Galtenor.Tools;

namespace Galtenor.Tutorial
{
    public class TutorialHintContainer : MonoBehaviour
    {
        public enum HintType
        {
            Click,
            SwipeVert,
            SwipeHor
        }

        [Header("Identity")]
        public string highlightId;

        [Header("Appearance")]
        public HintType hintType;
        public float hintScaleFactor = 1f;

        [Header("Hint Text")]
        public LocalizedString text;

        TutorialHint hint;
        PrefabsPool hintsPool;

        #region Public API

        public void Init(PrefabsPool hintsPool)
        {
            this.hintsPool = hintsPool;
        }

        public void ShowHint()
        {
            if (this.hintsPool == null) return;
            // The enum value is passed to the pool as the index of the prefab to spawn.
            hint = hintsPool.Spawn<TutorialHint>((int)hintType);
            hint.Show(transform,  text, hintScaleFactor);
        }

        public void HideHint()
        {
            if (hint != null)
            {
                hint.Hide();
            }
        }

        #endregion
    }
}

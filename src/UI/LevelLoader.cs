/*
 * Loads a configured level, either when the button wired up in Start is clicked or when Load is
 * called directly. Load goes through the scene transition's loading fade when a transition is
 * assigned, and loads the level directly otherwise.
 */
using UnityEngine;

namespace Galtenor.UI
{
    public class LevelLoader : MonoBehaviour
    {
        public SimpleButton button;
        public SceneTransition sceneTransition;
        public Engine.GaltenorLevel level = Engine.GaltenorLevel.Unidentified;

        void Start()
        {
            if (button != null)
            {
                button.Click += HandleClick;
            }
        }

        void HandleClick (SimpleButton btn)
        {
            Load();
        }

        public void Load()
        {
            if (sceneTransition != null)
            {
                sceneTransition.FadeInLoading(level);
            }
            else
            {
                Engine.GaltenorApplication.LoadLevel(level);
            }
        }
    }
}

/*
 * Plays hover and click sounds on the spaceship portal button. Pointer over restarts the hover
 * sound at full volume, pointer out fades it from 1 to 0 over fadeTime, and a click plays the
 * click sound if one is set. Both hover handlers stop this object's coroutines first, so one left
 * from an earlier hover change does not keep running.
 */
using Galtenor.Tools;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Prinoza
{
	public class SpaceshipPortalController : AudioFadeBehavior
	{
		public SimpleButton portalButton;
        public AudioSource ausHover;
        public AudioSource ausClick;
        public float fadeTime = 1f;

        private void Start()
        {
            portalButton.Over += HandleOver;
            portalButton.Out += HandleOut;
            portalButton.Click += HandleClick;
        }

        private void HandleClick(SimpleButton btn)
        {
            if (ausClick != null)
            {
                ausClick.Play();
            }
        }

        private void HandleOut(SimpleButton btn)
        {
            StopAllCoroutines();
            AudioFade(ausHover, 1f, 0, fadeTime);
        }

        private void HandleOver(SimpleButton btn)
        {
            StopAllCoroutines();
            // Volume is reset to 1 because a fade-out stopped partway may have left it lower.
            ausHover.volume = 1f;
            ausHover.Play();
        }
    }
}

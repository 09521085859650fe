/*
 * Shows a full-screen about overlay that takes over input while open, and hides it again. Show
 * pauses the badge spawner, registers this object as a listener with a filter pointing at itself,
 * fades the scene in, shows the overlay and re-enables input after the second fade. Hide undoes
 * each step inside a fade and removes the stored filter last. Any click or back press hides the
 * overlay.
 */
using DG.Tweening;
using Galtenor.UI;
using UnityEngine;

using Galtenor.Engine.Input;
using Galtenor.UI.Achievements;

namespace Galtenor.Prinoza;

public class PrinozaAboutScreen : MonoBehaviour, IInputClickListener, IInputBackListener, IFilteredListener
{
    [Header("References")]

    public SceneTransition sceneTransition;

    public FadeTransition fadeTransition;

    public Galtenor.Engine.Input.Cursor.Cursor cursor;

    public AchieveBadgeSpawner badgeSpawner;

    public GameObject tapToClose;

    /// <summary>
    /// Kept from Show so that Hide removes the same filter instance.
    /// </summary>
    private InputFilter filter;

    private void Awake()
    {
        tapToClose.gameObject.SetActive(true);
    }

    public void Show()
    {
        InputController.Instance.PushAllowExitGamePopupState(false);
        badgeSpawner.Pause();

        InputController.Instance.AddListener(this);
        InputController.Instance.AddFilter(this.filter = new InputFilter {Listener = this}, false);

        sceneTransition.FadeIn(() =>
        {
            gameObject.SetActive(true);

            // << binds tighter than |, so with the overlay on layer 5 and the cursor on layer 8
            // the mask is 32 | 256 = 288, and only those two layers render.
            int mask = 1 << gameObject.layer | (1 << cursor.gameObject.layer);
            Camera.main.cullingMask = mask;
            cursor.SetLayerMask(mask);

            fadeTransition.FadeOut(() =>
            {
                InputController.Instance.InputEnabled = true;
            });
        });

    }

    public void Hide()
    {
        InputController.Instance.RemoveListener(this);

        fadeTransition.FadeIn(() =>
        {
            InputController.Instance.PopAllowExitGamePopupState();

            sceneTransition.FadeOut(badgeSpawner.Resume);

            gameObject.SetActive(false);

            // -1 has every bit set, so the camera renders all layers again.
            Camera.main.cullingMask = -1;
            cursor.SetDefaultLayerMask();

            InputController.Instance.RemoveFilter(filter);
        });

    }

    public void OnClick()
    {
        Hide();
    }

    public void OnBackClick()
    {
        Hide();
    }

}

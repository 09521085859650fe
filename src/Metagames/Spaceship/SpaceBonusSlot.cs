/*
 * GUI slot that shows a spawned bonus's button and hint text and passes clicks on to the bonus.
 * The bonus drives the slot: Init binds it, Show and Hide fade it in and out, and SetButtonEnabled
 * gates clicks. Hovering fades the hint text in and leaving fades it out, using DOTween fades.
 */
using Galtenor.Analytics;
using Galtenor.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship {
  public class SpaceBonusSlot : MonoBehaviour {
    [Header("References")]
    public Transform bonusPosition;
    public GameObject guiGameObject;

    [Header("Animations")]
    public float slotShowDuration = 0.5f;
    public float textShowDuration = 0.75f;

    [Header("GUI")]
    public SimpleButton button;
    public Image guiSlotImage;
    public Text guiSlotText;

    private SpaceBonus bonus;
    private Color guiImageColor;
    private Tweener textTweener;

    /// <summary>
    /// Remembers the image's designed colour so Show can reuse its RGB, and starts the slot hidden.
    /// </summary>
    private void Start() {
      button.Over += HandleSlotButtonOver;
      button.Out += HandleSlotButtonOut;
      button.Click += HandleSlotButtonClick;

      guiImageColor = guiSlotImage.color;
      guiGameObject.SetActive(false);
    }

    public void Init(SpaceBonus bonus) {
      this.bonus = bonus;
      guiSlotText.text = bonus.bonusHintName;
    }

    public void SetButtonEnabled(bool enabled) {
      button.IsInteractable = enabled;
    }

    public void Show() {
      guiGameObject.SetActive(true);
      guiSlotText.enabled = false;
      // Starts the image fully transparent and fades it in; the hint text stays off until the slot
      // is hovered.
      var c = this.guiImageColor;
      c.a = 0;      
      guiSlotImage.color = c;
      guiSlotImage.DOFade(1, slotShowDuration);
    }

    public void Hide() {
      HideText(this.slotShowDuration);

      // The GUI object is deactivated only when the fade completes.
      guiSlotImage.DOFade(0, slotShowDuration).OnComplete(() => {
        guiGameObject.SetActive(false);
      });
    }

    public Vector3 GetSlotPosition() {
      return bonusPosition.position;
    }

    private void HandleSlotButtonClick(SimpleButton btn) {
      bonus.Activate();
    }

    private void HandleSlotButtonOver(SimpleButton btn) {
      // Kills any running text fade first, so two tweens never fight over the alpha.
      if (textTweener != null)
        textTweener.Kill();
      guiSlotText.enabled = true;

      var c = guiSlotText.color;
      c.a = 0;
      guiSlotText.color = c;
      textTweener = guiSlotText.DOFade(1, textShowDuration);
    }

    private void HideText(float duration) {
      if (textTweener != null)
        textTweener.Kill();
      textTweener = guiSlotText.DOFade(0, duration).OnComplete(() => {
        guiSlotText.enabled = false;
      });
    }

    private void HandleSlotButtonOut(SimpleButton btn) {
      HideText(this.textShowDuration);
    }

  }
}

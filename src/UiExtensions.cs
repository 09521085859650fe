using UnityEngine;
using UnityEngine.UI;

public static class UiExtensions
{
    public static void SetFillAmount(this Image image, float fillAmount)
    {
        // Writes only when the value differs, which skips redundant assignments.
        if (image.fillAmount != fillAmount)
        {
            image.fillAmount = fillAmount;
        }
    }
}

/*
 * Extension methods for Unity images, rect transforms and transforms that change one value and
 * keep the rest. The size setters work from the current rect size. The position and rotation
 * setters read the whole struct, change one component and write it back.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UiExtensions
{
    public static void SetFillAmount(this Image image, float fillAmount)
    {
        if (image.fillAmount != fillAmount)
        {
            image.fillAmount = fillAmount;
        }
    }

    public static Vector2 GetSize(this RectTransform rectTransform)
    {
        return rectTransform.rect.size;
    }

    /// <summary>
    /// Keeps the anchors and the pivot: sizeDelta becomes the size less the part the anchors span.
    /// </summary>
    public static void SetSize(this RectTransform rectTransform, Vector2 size)
    {
        // rect.size minus sizeDelta is the span the anchors give. Example: anchors stretched over
        // a 200-wide parent with sizeDelta.x of -20 give a width of 180. SetSize to 100 then sets
        // sizeDelta.x to 100 - (180 + 20) = -100, so the width becomes 200 - 100 = 100.
        rectTransform.sizeDelta = size - (rectTransform.GetSize() - rectTransform.sizeDelta);
    }

    public static void SetWidth(this RectTransform rectTransform, float width)
    {
        // Reads the current height so only the width changes.
        rectTransform.SetSize(new Vector2(width, rectTransform.GetSize().y));
    }

    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.SetSize(new Vector2(rectTransform.GetSize().x, height));
    }

    public static void SetPivotAndAnchors(this RectTransform rectTransform, Vector2 point)
    {
        // With both anchors at one point, sizeDelta afterwards equals the rect size; position
        // fields are not adjusted.
        rectTransform.pivot = point;
        rectTransform.anchorMin = point;
        rectTransform.anchorMax = point;
    }

    public static void SetLocalPositionX(this Transform transform, float x)
    {
        // localPosition returns a copy, so one axis is changed on a local and the vector is
        // written back whole.
        var position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void SetLocalPositionY(this Transform transform, float y)
    {
        var position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    public static void SetLocalPositionZ(this Transform transform, float z)
    {
        var position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }

    public static void SetLocalScale(this Transform transform, float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    public static void SetLocalRotationEulerX(this Transform transform, float x)
    {
        // The other two axes are written back as Unity reports them from localEulerAngles, which
        // may differ from the angles set earlier.
        var angles = transform.localEulerAngles;
        angles.x = x;
        transform.localEulerAngles = angles;
    }

    public static void SetLocalRotationEulerY(this Transform transform, float y)
    {
        var angles = transform.localEulerAngles;
        angles.y = y;
        transform.localEulerAngles = angles;
    }

    public static void SetLocalRotationEulerZ(this Transform transform, float z)
    {
        var angles = transform.localEulerAngles;
        angles.z = z;
        transform.localEulerAngles = angles;
    }
}

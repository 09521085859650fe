// Stand-in for UnityEngine.UI (Graphic, Image, Text, Selectable, Button, InputField): data holders, nothing is drawn or raycast.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        private Material graphicMaterial;

        public Color color { get; set; } = Color.white;

        public Material material
        {
            // With none set, Unity returns the graphic's shared default material; this stub makes
            // one with no shader for each graphic.
            get
            {
                if (graphicMaterial == null)
                {
                    graphicMaterial = new Material((Shader)null);
                }
                return graphicMaterial;
            }
            set { graphicMaterial = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas found = t.GetComponent<Canvas>();
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Empty here; Unity queues a material rebuild for the next canvas update.
        /// </summary>
        public void SetMaterialDirty()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        private Image targetImage;

        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }

        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };

        public Image image
        {
            get
            {
                if (targetImage == null)
                {
                    targetImage = GetComponent<Image>();
                }
                return targetImage;
            }
            set { targetImage = value; }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// Empty here; Unity's Button invokes onClick when submitted.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}

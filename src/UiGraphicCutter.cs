/*
 * Gives a UI Graphic its own copy of a cut material and fills the shader properties from the
 * graphic's size, canvas position, cut side and cut amount. Start picks the text or default
 * template and assigns the copy. The Graphic then fetches its material through IMaterialModifier,
 * which refreshes the properties each time. Update forces that refresh only when cutAmount
 * changed, so other changes wait for the next rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class UiGraphicCutter : MonoBehaviour, IMaterialModifier
{
    public enum CutSide
    {
        FromRight,
        FromLeft,
        FromTop,
        FromBottom
    }

    [Range(0, 1)]
    public float cutAmount = 0;

    public Material cutDefaultMaterial;
    public Material cutTextMaterial;

    public CutSide cutSide = CutSide.FromBottom;

    /// <summary>
    /// The cutAmount last written to the material; Update compares against it.
    /// </summary>
    float lastCutAmount = 0;

    Material material;
    Vector4 cutVector;
    Vector4 cutPosition;
    Graphic graphic;
    Transform canvasTransform;
    Transform myTransform;

    #region impl IMaterialModifier

    Material IMaterialModifier.GetModifiedMaterial(Material baseMaterial)
    {
        // baseMaterial is ignored; the returned material is the copy made in Start, which must
        // have run first.
        UpdateMaterialProps();
        return material;
    }

    #endregion

    #region impl unity

    void Start()
    {
        graphic = GetComponent<Graphic>();

        if (graphic is Text)
        {
            material = new Material(cutTextMaterial);
        }
        else
        {
            material = new Material(cutDefaultMaterial);
        }

        graphic.material = material;

        canvasTransform = graphic.canvas.transform;
        myTransform = transform;
    }

    #endregion

    void UpdateMaterialProps()
    {
        Vector2 m = Vector2.zero;

        switch (cutSide)
        {
            case CutSide.FromRight:
                {
                    m = new Vector2(-1, 0);

                    break;
                }
            case CutSide.FromLeft:
                {
                    m = new Vector2(1, 0);
                    break;
                }
            case CutSide.FromTop:
                {
                    m = new Vector2(0, -1);
                    break;
                }
            case CutSide.FromBottom:
                {
                    m = new Vector2(0, 1);
                    break;
                }
        }

        // Example: FromBottom with a 200x100 rect gives m (0,1) and cutPosition (0,50) plus the
        // pivot's canvas-space position. _CutSize is then (0.005, 0.01).
        cutPosition = m * 0.5f;
        cutVector = m;

        Vector2 rectSize = graphic.rectTransform.GetSize();
        cutPosition.Scale(rectSize);

        Vector4 posOnCanvas = canvasTransform.InverseTransformPoint(myTransform.position);

        cutPosition += posOnCanvas;

        material.SetVector("_CutVector", cutVector);
        material.SetVector("_CutPosition", cutPosition);

        rectSize.x = 1 / rectSize.x;
        rectSize.y = 1 / rectSize.y;

        material.SetVector("_CutSize", rectSize);
        // Sent inverted: a cutAmount of 0.25 becomes 0.75.
        material.SetFloat("_CutAmount", 1 - cutAmount);

        lastCutAmount = cutAmount;
    }

    void Update()
    {
        if (lastCutAmount != cutAmount)
        {
            graphic.SetMaterialDirty();
        }
    }
}

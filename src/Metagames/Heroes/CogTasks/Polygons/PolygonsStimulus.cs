/*
 * Drives one polygon figure used as a stimulus. It tiles symbol textures and colors onto the
 * figure's faces through shader arrays, spins the figure one full turn after another around its
 * local up axis, and animates its scale. AssignSymbols sets up the material the first time it is
 * called. Rotation and relative scaling run as coroutines, and Recycle stops all of them and
 * restores the default state before the object is reused. A cursor click raises Select with this
 * instance, while IsInteractable only changes the cursor state it reports.
 */
using UnityEngine;
using System.Collections;

using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{
  public class PolygonsStimulus: MonoBehaviour, ICursorHandler, IFilteredListener
  {
    private const int FACES_MAX = 8;

    public Renderer renderer;
    public int atlasSize = 4;

    [Header("Effects")]
    public ParticleSystem fxIdle;
    public ParticleSystem fxRing;

    public event System.Action<PolygonsStimulus> Select;

    /// <summary>
    /// Null until Init runs, which is how AssignSymbols knows to initialise on its first call.
    /// </summary>
    private Material material = null;
    private Vector4 scaleVect;
    private WaitForEndOfFrame waitEndFrame;

    private int idOffsets;
    private int idColors;

    /// <summary>
    /// Reused by every AssignSymbols call. The shader receives all FACES_MAX slots, so slots past
    /// symbols.Length keep the values from an earlier call.
    /// </summary>
    private Color[] tmpColors = new Color[FACES_MAX];
    private Vector4[] tmpVectors = new Vector4[FACES_MAX];


    private void Init()
    {

      material = renderer.material;

      // setup 
      idColors = Shader.PropertyToID("_SideColors");
      idOffsets = Shader.PropertyToID("_SideTexSTs");

      // Each atlas tile spans 1/atlasSize of the texture on each axis, 0.25 for the default 4. The
      // z and w components hold this scale, while x and y later become the tile offset.
      float side = 1.0f / atlasSize;
      scaleVect = new Vector4(0, 0, side, side);
    }


    public void AssignSymbols(int[] symbols, Color[] colors)
    {

      if (material == null)
      {
        Init();
      }
        
      Vector4 vect = scaleVect;

      // Rows are counted from the top of the atlas, so the row index is flipped. With atlasSize 4,
      // symbol 6 gives column 2 and row 1, which flips to row 2 and an offset of (0.5, 0.5).
      int yId = atlasSize - 1;

      for (int i = 0; i < symbols.Length; i++)
      {

        int id = symbols[i];

        int xId = id % atlasSize;
        int yn = id / atlasSize;

        int yId0 = yId - yn;

        vect.x = vect.z * xId;
        vect.y = vect.w * yId0;

        // Colors are picked by symbol id, not by face index. At most FACES_MAX symbols fit in
        // these arrays.
        tmpColors[i] = colors[id];
        tmpVectors[i] = vect;
      }

      material.SetColorArray(idColors, tmpColors);
      material.SetVectorArray(idOffsets, tmpVectors);

    }

    public bool IsInteractable { get; set; }

    public void StartRotation(float speed, int dir, bool changeDir = false)
    {
      // speed is in turns per second, so 0.25 gives a 4 second turn.
      float time = 1.0f / speed;
      StartCoroutine(RotateAround(time, dir, changeDir));
    }

    public void Recycle()
    {
      StopAllCoroutines();
      IsInteractable = true;
      transform.localScale = Vector3.one;
      this.fxRing.Stop();
      this.fxIdle.Stop();
    }

    public void Scale(float t)
    {
      transform.localScale = Vector3.one * t;
    }

    public void ScaleRelative(float time, Vector3 toScale)
    {
      StartCoroutine(Scale(time, toScale));
    }



    public void PlayEffects()
    {
      fxRing.Play();
      fxIdle.Play();
    }

    private IEnumerator Scale(float time, Vector3 toScale)
    {
      float elapsed = 0;
      Vector3 fromScale = transform.localScale;

      while(elapsed < time)
      {
        elapsed += Time.deltaTime;

        transform.localScale = Vector3.Lerp(fromScale, toScale, elapsed / time);

        yield return waitEndFrame;
      }
    }

    private IEnumerator RotateAround(float time, int dir, bool changeDir = false)
    {
      if (waitEndFrame == null)
      {
        waitEndFrame = new WaitForEndOfFrame();
      }
        
      float elapsed = 0;
      Quaternion rotation = transform.localRotation;

      while(elapsed < time)
      {
        elapsed += Time.deltaTime;

        // The angle is measured from the rotation held when the coroutine started, so each turn
        // ends exactly where it began.
        float angle = Mathf.Lerp(0, 360 * dir, Mathf.Clamp01(elapsed / time));

        transform.localRotation = rotation;
        transform.Rotate(Vector3.up, angle, Space.Self);

        yield return waitEndFrame;
      }

      if (changeDir)
      {
        dir *= -1;
      }

      // Starts the next turn, flipping the direction first when asked, so rotation goes on until
      // StopAllCoroutines runs in Recycle.
      StartCoroutine(RotateAround(time, dir, changeDir));
    }

    #region ICursorHandler implementation

    public void OnCursorOver() 
    {
    }

    public void OnCursorOut() 
    {
    }

    public void OnCursorClick()
    {
      if (Select != null)
      {
        Select(this);
      }
    }

    public CursorState GetCursorState()
    {
      // Only an interactable stimulus shows the active cursor.
      return IsInteractable ? CursorState.Active : CursorState.Default;
    }

    #endregion
  }
}

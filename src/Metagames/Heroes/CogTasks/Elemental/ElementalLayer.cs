/*
 * Places one layer on a ring in its parent's XY plane, using an angle in degrees, a ring radius
 * and a turn about Z. It sizes its clickable box and its border to the grid and raises Click when
 * the cursor clicks it. PreFold moves the layer toward a new angle, turn and radius and keeps
 * those values once t reaches 1. Fold changes only the radius, starting from the kept values.
 */
using System;
using Galtenor.Engine.Input.Cursor;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental
{
   public class ElementalLayer : MonoBehaviour, ICursorHandler, Galtenor.Engine.Input.IFilteredListener
   {
      public float CubesRotation { get; set; }
      public Canvas Border;
      public BoxCollider Collider;

      private float Angle;
      private float RingScale;
      private float Rotation;

      public event Action<ElementalLayer> Click;

      public void SetPosition ( float angle, float rotation, float ringScale, int gridSize, int layer )
      {
         this.Angle       = angle;
         this.RingScale   = ringScale;
         this.Rotation    = rotation;
         this.CubesRotation = 0f;

         // The collider is gridSize units square and flat, and the border is 100 units per cell,
         // so a 3 grid gives a 300 by 300 border.
         this.Collider.size = new Vector3 ( gridSize, gridSize, 0 );
         ( this.Border.transform as RectTransform ).sizeDelta = Vector2.one * 100f * gridSize;

         this.UpdatePosition ( angle, rotation, ringScale );
      }

      public void ShowBorder ( bool value = true )
      {
         // Hiding the border also deactivates the collider's object.
         this.Border.gameObject.SetActive ( value );
         this.Collider.gameObject.SetActive ( value );
      }

      private void UpdatePosition ( float angle, float rotation, float scale )
      {
         // An angle of 90 with scale 2 gives the local position (0, 2, 0).
         float radAngle = angle * Mathf.PI / 180.0f;
         this.transform.localPosition = new Vector3 ( scale * Mathf.Cos ( radAngle )
                                                    , scale * Mathf.Sin ( radAngle ), 0f );

         this.transform.localRotation = Quaternion.AngleAxis ( rotation, Vector3.forward );
      }

      public void PreFold ( float t, float toAngle, float toRotation, float toRingScale )
      {
         float angle = Mathf.Lerp ( Angle, toAngle, t );
         float rotation = Mathf.Lerp ( Rotation, toRotation, t );
         float ringScale = Mathf.Lerp ( RingScale, toRingScale, t );

         this.UpdatePosition ( angle, rotation, ringScale  );

         // The new values are kept only at t >= 1, so a Fold after an unfinished PreFold starts
         // from the old ones.
         if ( t >= 1f )
         {
            Angle = angle;
            RingScale = ringScale;
            Rotation = rotation;
         }
      }

      public void Fold ( float t, float ringScale )
      {
         // Fold never stores the new radius, so a later PreFold or Fold still starts from
         // RingScale.
         this.UpdatePosition ( Angle, Rotation, Mathf.Lerp ( RingScale, ringScale, t ) );
      }

      #region ICursorHandler

      public void OnCursorOver ()
      {

      }

      public void OnCursorOut ()
      {

      }

      public void OnCursorClick ()
      {
         // Does nothing when no listener is attached.
         if ( Click != null ) Click ( this );
      }

      public CursorState GetCursorState ()
      {
         return CursorState.Default;
      }

      #endregion
   }
}

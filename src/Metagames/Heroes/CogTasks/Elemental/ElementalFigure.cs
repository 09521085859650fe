/*
 * Animates a figure that, once ShowFullSize puts it at full scale, rocks around its starting
 * rotation. It leans left, returns to centre, leans right, centre, up, centre, down, centre and
 * then left again, each leg taking RotationTime seconds. MoveToPlace moves it and scales it from
 * the full-size spot toward a target. StopRotation ends the rocking and restores the starting
 * rotation.
 */
using UnityEngine;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental
{
   public class ElementalFigure : MonoBehaviour
   {
      public TutorialHighlight Highlight;
      /// <summary>
      /// InitPosition and InitRotation are captured once in Awake, so every lean is measured from
      /// the pose the figure starts with.
      /// </summary>
      public Vector3 InitPosition { get; private set; }

      public float RotationAngle = 35f;
      public float RotationTime = 2f;

      private float Timer;
      private Vector3 FullSizePosition;

      /// <summary>
      /// PrevState remembers which lean came before Center, so Update can pick the next lean.
      /// </summary>
      private RotationState State;
      private RotationState PrevState;
      private Quaternion InitRotation;
      private Quaternion FromRotation;
      private Quaternion ToRotation;

      private enum RotationState
      {
         None,
         Left,
         Right,
         Up,
         Down,
         Center
      }

      private void Awake ()
      {
         this.InitRotation = this.transform.localRotation;
         this.InitPosition = this.transform.localPosition;
      }

      /// <summary>
      /// Each leg starts from the current rotation, so a change made mid-lean blends from wherever
      /// the figure is. Center and None leave ToRotation at InitRotation.
      /// </summary>
      private void SetState ( RotationState state )
      {
         this.PrevState = this.State;
         this.State    = state;
         this.Timer        = 0f;

         this.FromRotation = this.transform.localRotation;
         this.ToRotation   = this.InitRotation;

         switch ( State )
         {
         case RotationState.Left:
            this.ToRotation *= Quaternion.AngleAxis ( +RotationAngle, Vector3.forward );
            break;
         case RotationState.Right:
             this.ToRotation *= Quaternion.AngleAxis ( -RotationAngle, Vector3.forward );
             break;
         case RotationState.Up:
            this.ToRotation *= Quaternion.AngleAxis ( +RotationAngle, Vector3.left );
             break;
         case RotationState.Down:
            this.ToRotation *= Quaternion.AngleAxis ( -RotationAngle, Vector3.left );
             break;
         }
      }

      private void Update ()
      {
         if ( State == RotationState.None ) return;

         this.Timer += Time.deltaTime;
         // With RotationTime 2 and 0.5 s elapsed, t is 0.25; Clamp01 holds t at 1 once the leg has
         // run its full time.
         float t = Mathf.Clamp01 ( this.Timer / RotationTime );

         this.transform.localRotation = Quaternion.Lerp ( FromRotation, ToRotation, t );

         if ( t >= 1f )
         {
            if ( State == RotationState.Center )
            {
               switch ( PrevState )
               {
               case RotationState.Left:
                   SetState ( RotationState.Right );
                  break;
               case RotationState.Right:
                   SetState ( RotationState.Up );
                  break;
               case RotationState.Up:
                   SetState ( RotationState.Down );
                  break;
               case RotationState.Down:
                   SetState ( RotationState.Left );
                  break;
               }
            }
            else
            {
               SetState ( RotationState.Center );
            }
         }
         
      }

      /// <summary>
      /// SetState(None) stops Update from touching the rotation, and the rotation is then snapped
      /// back, because SetState only sets a target.
      /// </summary>
      public void StopRotation ()
      {
         this.SetState ( RotationState.None );
         this.transform.localRotation = this.InitRotation;
      }

      public void ShowFullSize ( Vector3 position )
      {
         this.FullSizePosition = position;
         this.transform.localScale = Vector3.one;
         this.transform.localPosition = position;

         SetState ( RotationState.Left );
      }

      /// <summary>
      /// Scale and position both follow t; for example, a scale of 0.4 at t = 0.5 gives 0.7. The
      /// rocking keeps running unless StopRotation has been called.
      /// </summary>
      public void MoveToPlace ( float t, float scale, Vector3 position )
      {
         this.transform.localScale = Vector3.Lerp ( Vector3.one, Vector3.one * scale, t );
         this.transform.localPosition = Vector3.Lerp ( this.FullSizePosition, position, t );
      }
   }
}

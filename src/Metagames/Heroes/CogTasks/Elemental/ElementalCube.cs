/*
 * Represents one cube of the elemental task. Init names it after its grid cell, hides it and
 * records its starting layer. Build shows it with a material, places it under a parent and turns
 * it about the up axis. StackTo marks it for another layer, and AnimateStack then raises it over a
 * progress value from 0 to 1.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental
{
   public class ElementalCube : MonoBehaviour
   {
      public Renderer Renderer;

      private int layerInit;
      private int layerTarget;
      private bool isStacked;

      public void Init ( Vector2 position, int layer )
      {
         this.name    = string.Format ( "Cube ({0}, {1})", position.x, position.y );
         this.isStacked = false;
         this.layerInit = layer;

         this.Renderer.enabled = false;
      }

      public void Build ( Material material, Transform parent, Vector3 position, float rotation )
      {
         this.Renderer.enabled        = true;
         this.Renderer.sharedMaterial = material;

         this.transform.SetParent ( parent, false );
         this.transform.localPosition = position;
         this.transform.localScale    = Vector3.one;
         this.transform.localRotation = Quaternion.AngleAxis ( rotation, Vector3.up );
      }

      public void StackTo ( int layer )
      {
         this.isStacked = true;
         this.layerTarget = layer;
      }

      public void AnimateStack ( float t, int layer )
      {
         // Only cubes marked by StackTo move, and only during the pass for their own starting
         // layer.
         if ( !this.isStacked || layer != this.layerInit ) return;

         Vector3 pos = this.transform.localPosition;
         // Height is the layer difference scaled by t and measured from 0. For example, moving
         // from layer 1 to layer 3 at t = 0.5 gives y = 1.
         pos.y = Mathf.Lerp ( 0f, this.layerTarget - this.layerInit, t );

         this.transform.localPosition = pos;
      }
   }
}

/*
 * Draws a two-point line between two transforms, refreshing both ends every frame while enabled,
 * and attaches a highlight particle effect to the target end.
 */
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    /// Beam which travels from one point to another. 
    public class AnimatedBeam : MonoBehaviour
    {
        public LineRenderer Renderer;
        public ParticleSystem highlight;


        public float frequency = 2f;

        Transform trFrom, trTo;
        float timer = 0f;

        void Start()
        {
            enabled = false;
        }

        /// <summary>
        /// The highlight is reparented under trTo without keeping its world position, so it sits at
        /// its local offset from the target.
        /// </summary>
        public void Init(Transform trFrom, Transform trTo)
        {
            this.trFrom = trFrom;
            this.trTo = trTo;
            Renderer.SetVertexCount(2);
            Renderer.SetPosition(0, trFrom.position);
            Renderer.SetPosition(1, trTo.position);

            enabled = true;
            timer = 0f;

            highlight.transform.SetParent(trTo, false);
            highlight.Play();
        }

        public void Stop()
        {
            Renderer.SetVertexCount(0);
            
            enabled = false;

            highlight.Stop();
        }

        /// <summary>
        /// Relies on Init having set both transforms; Start keeps the component disabled until
        /// then.
        /// </summary>
        void Update()
        {
            Renderer.SetPosition(0, trFrom.position);
            Renderer.SetPosition(1, trTo.position);
            
            timer += Time.deltaTime;
        }
    }
}

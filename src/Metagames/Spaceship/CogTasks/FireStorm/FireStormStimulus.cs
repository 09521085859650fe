/*
 * A colored orb placed by polar coordinates, an angle in degrees and a distance, relative to its
 * parent's position and rotation. Animation methods take a normalized t supplied by the caller
 * each frame. Rotate, Translate and Swap compute positions from the stored Angle and Distance and
 * commit their change only when t reaches 1. Join pulls the orb to the center, and Spawn moves it
 * from an origin to the position fixed at Init. Equality compares only the color index.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormStimulus : MonoBehaviour
    {
        public int Color { get; private set; }

        public MeshRenderer Renderer;
        [Space(10)]
        public ParticleSystem SpawnFX;
        public ParticleSystem ShootFX;
        public ParticleSystem ExplodeFX;
        public ParticleSystem SelectedFX;

        public float ColorChangeTime = 0.2f;

        private float Angle;
        private float Distance;
        private Vector3 SpawnPosition;

        /// <summary>
        /// Built on the first Swap frame and cleared at t ≥ 1, so the start point is captured once
        /// per swap.
        /// </summary>
        private SwapCurve? Curve;

        private bool IsExploded;

        public void Init(float angle, float distance, int colorIndex, Material material)
        {
            Color = colorIndex;
            Angle = angle;
            Distance = distance;
            IsExploded = false;
            Renderer.enabled = true;
            Renderer.material = material;
            // Computed from the parent's pose at Init time; later parent movement does not change
            // it.
            SpawnPosition = GetPosition(angle, distance);
        }

        public void Change(int colorIndex, Material material)
        {
            Color = colorIndex;
            Renderer.material = material;
            SpawnFX.Play();
        }

        /// <summary>
        /// Example: angle 0 and distance 2 give local (2, 0, 0), which is then rotated by the
        /// parent's rotation and offset by its position. With no parent, the local point is
        /// returned as the position.
        /// </summary>
        public Vector3 GetPosition(float angle, float distance)
        {
            var x = distance*Mathf.Cos(angle*Mathf.Deg2Rad);
            var y = distance*Mathf.Sin(angle*Mathf.Deg2Rad);

            var localPos = new Vector3(x, y, 0f);
            var parent = transform.parent;

            if (parent != null)
            {
                return parent.position + parent.rotation*localPos;
            }
            
            return localPos;
        }

        public void Pause()
        {
            enabled = false;
            ShootFX.TryPause();
            SpawnFX.TryPause();
            ExplodeFX.TryPause();
        }

        public void Resume()
        {
            enabled = true;
            ShootFX.TryResume();
            SpawnFX.TryResume();
            ExplodeFX.TryResume();
        }

        public void Explode()
        {
            IsExploded = true;
            Renderer.enabled = false;
            ExplodeFX.Play();
        }

        /// <summary>
        /// Example: Angle 30, angle 60, t 0.5 places the orb at 60°. At t 1 it is at 90° and Angle
        /// becomes 90. Each animation must reach t ≥ 1 in exactly one call, or the change is
        /// committed again.
        /// </summary>
        public void Rotate(float angle, float t)
        {
            transform.position = GetPosition(Angle + angle*t, Distance);

            if (t >= 1f)
            {
                Angle += angle;
            }
        }

        public void Translate(float distance, float t)
        {
            transform.position = GetPosition(Angle, Distance + distance*t);

            if (t >= 1f)
            {
                Distance += distance;
            }
        }

        /// <summary>
        /// Exploded orbs stay put. At t 0.5 the orb sits halfway to the center; at t ≥ 1 Distance
        /// becomes 0 and the orb is hidden.
        /// </summary>
        public void Join(float t)
        {
            if (IsExploded)
            {
                return;
            }

            if (!ShootFX.isPlaying)
            {
                ShootFX.Play();
            }

            transform.position = GetPosition(Angle, Distance - Distance*t);

            if (t >= 1f)
            {
                Distance = 0f;

                ShootFX.Stop();
                Renderer.enabled = false;
            }
        }

        /// <summary>
        /// Follows a curve from the current position to the target whose midpoint is pushed by
        /// depth along z. Scale peaks at t 0.5: 1.5 for negative depth, 0.5 otherwise. For example,
        /// depth -1 at t 0.25 gives 1.25. The distance argument only updates the stored Distance at
        /// the end; Angle is left unchanged.
        /// </summary>
        public void Swap(float distance, float t, Transform target, float depth)
        {
            if (Curve == null)
            {
                Curve = new SwapCurve(transform, target, depth);
            }

            transform.position = Curve.Value.GetPoint(t);
            transform.localScale = Vector3.one*(1f + (t <= 0.5f ? t : 1f - t)*(depth < 0f ? 1 : -1));

            if (t >= 1f)
            {
                Curve = null;

                Distance += distance;
            }
        }

        /// <summary>
        /// The spawn effect starts on an early frame (t ≤ 0.1) if it is not already playing, and
        /// stops at t ≥ 1.
        /// </summary>
        public void Spawn(Vector3 origin, float t)
        {
            if (t <= 0.1f && !SpawnFX.isPlaying)
            {
                SpawnFX.Play();
            }

            transform.position = Vector3.Lerp(origin, SpawnPosition, t);

            if (t >= 1f)
            {
                SpawnFX.Stop();
            }
        }

        public void SetConnected(bool value)
        {
            if (value)
            {
                SelectedFX.Play();
            }
            else
            {
                SelectedFX.Stop();
            }
        }
        
        /// <summary>
        /// Two orbs count as equal when their color indices match.
        /// </summary>
        public bool Equals(FireStormStimulus other)
        {
            return other.Color == Color;
        }

        /// <summary>
        /// While a swap is in progress, draws its curve as segments sampled every 0.1 of t.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (Curve == null)
            {
                return;
            }

            float t = 0f;
            var prev = Curve.Value.GetPoint(t);

            while (t < 1.0f)
            {
                t += 0.1f;

                var next = Curve.Value.GetPoint(t);

                Gizmos.DrawLine(prev, next);

                prev = next;
            }
        }

        private struct SwapCurve
        {
            public readonly Vector3 Start;
            public readonly Vector3 End;
            public readonly Vector3 Mid;

            public SwapCurve(Transform stimulus, Transform target, float depth)
            {
                Start = stimulus.position;
                End = target.position;
                // The midpoint lies halfway between the endpoints, and the next line offsets it
                // along z by depth.
                Mid = Start + (End - Start)/2.0f;
                Mid.z += depth;
            }

            public Vector3 GetPoint(float t)
            {
                return MathExtensions.BiSpline(Start, Mid, End, t);
            }
        }
    }
}

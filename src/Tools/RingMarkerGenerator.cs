/*
 * Animates a set of ring meshes that fly from a point near the camera toward a marker supplied by
 * an IRingMarkerProvider, and scales them toward the marker's scale. Init must run first: it
 * builds the rings, the per-ring timelines and the mesh cache. StartTracking then records the
 * direction to the marker and starts the RingAnimation coroutine. While the component is enabled,
 * Update measures how far the camera's forward vector has turned from that direction. Each time an
 * animation pass ends, OnRingsFinished either calls the provider's OnTrackingComplete or replays
 * the pass with the mesh already built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Tools
{
    /// <summary>
    /// Serves as the float comparer of its own ringMeshes dictionary, so the generator decides
    /// which thickness keys count as the same mesh.
    /// </summary>
    public class RingMarkerGenerator : MonoBehaviour, IEqualityComparer<float>
    {
        public Material ringMaterial;
        [Header("Curves")]
        public AnimationCurve scaleCurve;
        public AnimationCurve positionCurve;
        /// <summary>
        /// Angle in degrees between the camera's forward and the recorded marker direction. Below
        /// it, a finished pass ends tracking; at or above it, the animation repeats.
        /// </summary>
        public float        minCameraAngle  = 30;
        public int          numRings        = 2;
        public int          numVertices     = 32;
        /// <summary>
        /// Both per-unit values are multiplied by the camera-to-marker distance when a mesh is
        /// built. With the defaults at distance 4, the radius is 5.2 and the thickness 0.2.
        /// </summary>
        public float        radiusPerUnit   = 1.3f;
        public float        thicknessPerUnit = 0.05f;
        public float        animationTime   = 3;
        /// <summary>
        /// Fraction of animationTime that each ring's timeline lasts when there is more than one
        /// ring. With 2 rings, 0.8 and 3 seconds, ring 0 runs from 0 to 2.4 s and ring 1 from 0.6
        /// to 3 s.
        /// </summary>
        public float        timingOverlapp  = 0.8f;
        TimingDistributor   timings         = new TimingDistributor(16);

        /// <summary>
        /// One cached yield instruction is reused on every frame of the coroutine, so no new object
        /// is made per frame.
        /// </summary>
        readonly WaitForEndOfFrame waitEndFrame = new WaitForEndOfFrame();

        IRingMarkerProvider        provider;
        Coroutine                  routine;
        Transform[]                rings;
        /// <summary>
        /// Keyed by thickness, but compared by cell through this class, so every thickness in the
        /// same cell finds the same mesh.
        /// </summary>
        Dictionary<float, Mesh>    ringMeshes;
        /// <summary>
        /// Written by Update every frame while enabled and read by OnRingsFinished to decide
        /// whether tracking is done.
        /// </summary>
        float                      trackingAngle;
        /// <summary>
        /// Recorded once in StartTracking and not refreshed while passes repeat, so the angle is
        /// measured against the marker's position at that moment.
        /// </summary>
        Vector3                    trackingVector;
        Transform                  cameraTransform;
        float                      thicknessEqualityCellFactor;
        /// <summary>
        /// Created on first use by GetRingMaterial and then shared by all rings.
        /// </summary>
        Material                   ringMaterialQueued;

        // Equality Comparer for a thickness Cell, so we create exactly 
        // the defined amount of different thickneses
        bool IEqualityComparer<float>.Equals(float x, float y)
        {
            // Two thicknesses are equal when they fall in the same cell, so the hash below must
            // also come from the cell index.
            return FloatThicknessCell(x) == FloatThicknessCell(y);
        }

        int IEqualityComparer<float>.GetHashCode(float obj)
        {
            return FloatThicknessCell(obj).GetHashCode(); 
        }

        /// <summary>
        /// Starts disabled so that Update, which needs the cameraTransform set in Init, runs only
        /// from StartTracking until tracking completes or is terminated.
        /// </summary>
        void Awake()
        {
            enabled = false;
        }

        void Update()
        {
            trackingAngle = Vector3.Angle(cameraTransform.forward, trackingVector);
        }


        /// <summary>
        /// Must run before StartTracking. It stores the provider, sets up the thickness cells and
        /// timelines, caches the main camera and creates numRings hidden ring objects.
        /// </summary>
        public void Init(IRingMarkerProvider provider)
        {
            this.provider = provider;

            ringMeshes              = new Dictionary<float, Mesh>(this);
            // Thickness is thicknessPerUnit times distance and the cell width is three times
            // thicknessPerUnit, so the cell index is floor(distance / 3). Distances from 0 to just
            // under 3 share cell 0, from 3 to just under 6 share cell 1, and so on.
            thicknessEqualityCellFactor = 1 / (thicknessPerUnit * 3); // 3 sigma rule for avg. 6 thickness gradations per unit
            // Timelines and the ring array are sized only here, so later edits to numRings,
            // timingOverlapp or animationTime reach them only through another Init.
            timings.DistributeOverlapped(numRings, timingOverlapp, animationTime);
            cameraTransform         = Camera.main.transform;
            rings                   = new Transform[numRings];

            for (int r = 0; r < numRings; ++r)
            {
                rings[r]            = CreateRing();
            }
        }

        /// <summary>
        /// Does nothing until Init has stored a provider.
        /// </summary>
        public void StartTracking()
        {
            if (provider == null)
            {
                return;
            }

            enabled                 = true;
            trackingVector          = provider.GetMarkerPosition() - cameraTransform.position;
            // Passes true so that a mesh matching the current distance is chosen before the first
            // pass.
            routine                 = StartCoroutine(RingAnimation(true));
        }

        /// <summary>
        /// Acts only while a pass is running, and hides every ring. Without terminate, it hands
        /// over to OnRingsFinished, which may complete tracking or start another pass. With
        /// terminate, it only disables the component, and the provider is not told that tracking
        /// completed.
        /// </summary>
        public void ForceFinish(bool terminate = false)
        {
            if (routine != null)
            {
                StopCoroutine(routine);
                routine = null;

                foreach (Transform ring in rings)
                {
                    ring.gameObject.SetActive(false);
                }

                if (!terminate)
                {
                    OnRingsFinished();
                }
                else
                {
                    enabled = false;
                }
            }
        }

        /// <summary>
        /// Every ring shares one copy of ringMaterial. Render queue 5000 is the top of Unity's
        /// range, so the rings draw after the geometry, transparent and overlay queues.
        /// </summary>
        Material GetRingMaterial()
        {
            if (ringMaterialQueued == null)
            {
                ringMaterialQueued = new Material(ringMaterial);
                ringMaterialQueued.renderQueue = 5000;
            }

            return ringMaterialQueued;
        }

        /// <summary>
        /// Each ring is a hidden child of this object; its mesh is assigned later by
        /// CreateRingsMesh.
        /// </summary>
        Transform CreateRing()
        {
            GameObject       obj    = new GameObject("Ring");
            obj.AddComponent<MeshFilter>();
            obj.AddComponent<MeshRenderer>().sharedMaterial = GetRingMaterial();
            obj.transform.SetParent(transform);
            obj.SetActive(false);

            return obj.transform;
        }

        /// <summary>
        /// On a cache miss it builds a mesh with the given radius. A hit returns the mesh built for
        /// the first distance seen in that cell, radius included. The chosen mesh is then assigned
        /// to every ring.
        /// </summary>
        void CreateRingsMesh(float radius, float thickness)
        {
            if (!ringMeshes.TryGetValue(thickness, out Mesh mesh))
            {
                mesh = MeshGenerator.CreateRing(radius, true, thickness, numVertices);
                ringMeshes.Add(thickness, mesh);
            }

            foreach (Transform ring in rings)
            {
                ring.GetComponent<MeshFilter>().sharedMesh = mesh;
            }
        }

        /// <summary>
        /// Runs one pass: picks a start point, optionally picks a mesh, then moves, scales and
        /// shows or hides each ring until animationTime has elapsed.
        /// </summary>
        IEnumerator RingAnimation(bool createMesh = true)
        {
            // Track
            float         distance        = Vector3.Distance(cameraTransform.position, provider.GetMarkerPosition());
            // The angle is taken against world +Z, not the camera's forward.
            float         angle           = Vector3.Angle(Vector3.forward, trackingVector);
            // The start point lies distance units from the camera along world Z. If the marker
            // direction is more than 90 degrees from +Z, the start is on the +Z side; otherwise it
            // is on the -Z side.
            Vector3       positionFrom    = cameraTransform.position + Vector3.forward * distance * (angle > 90 ? 1 : -1);

            // Repeat passes pass false and keep the meshes already on the rings.
            if (createMesh)
            {
                CreateRingsMesh(radiusPerUnit * distance, thicknessPerUnit * distance);
            }

            // Animate
            float         elapsed         = 0;
            while (elapsed < animationTime)
            {
                // Elapsed time grows before rings are evaluated, so the last pass sees elapsed at
                // or past animationTime and drives late timelines to progress 1.
                elapsed                    += Time.deltaTime;

                for (int r = 0; r < rings.Length; ++r)
                {
                    // A single ring uses the plain fraction of animationTime. Otherwise ring r
                    // follows its own timeline: with the 2-ring example, at 1.8 s ring 1 gives
                    // (1.8 - 0.6) / 2.4 = 0.5.
                    float       t           = rings.Length > 1 ? timings.ProgressFor(r, elapsed) : Mathf.Clamp01(elapsed / animationTime);

                    Transform     ring        = rings[r];
                    // A ring is visible only while its progress is strictly between 0 and 1, so it
                    // stays hidden before its timeline starts and is hidden again once the
                    // timeline ends.
                    if (t > 0 && t < 1 && !ring.gameObject.activeSelf)
                    {
                        ring.gameObject.SetActive(true);
                    }
                    else
                    if (t >= 1 && ring.gameObject.activeSelf)
                    {
                        ring.gameObject.SetActive(false);
                    }

                    // The target is read every frame, so a moving marker is followed. The curves
                    // map linear progress onto the interpolation factor.
                    ring.position       = Vector3.Lerp(positionFrom, provider.GetMarkerPosition(), positionCurve.Evaluate(t));
                    ring.localScale     = Vector3.Lerp(Vector3.one, provider.GetMarkerScale(), scaleCurve.Evaluate(t));
                    ring.rotation       = provider.GetMarkerRotation();
                }

                yield return waitEndFrame;
            }


            // Cleared before OnRingsFinished so that ForceFinish sees no running pass;
            // OnRingsFinished may store a new one.
            routine                    = null;
            OnRingsFinished();
        }

        void OnRingsFinished()
        {
            // Uses the angle measured by Update during the pass that just ended.
            if (trackingAngle < minCameraAngle)
            {
                // Stop tracking
                CompleteTracking();
            }
            else
            {
                // Keep tracking
                routine             = StartCoroutine(RingAnimation(false));
            }
        }

        void CompleteTracking()
        {
            // Disabling stops Update before the provider reacts to completion.
            enabled                 = false;
            provider.OnTrackingComplete();
        }
        
        /// <summary>
        /// Example: with thicknessPerUnit 0.05, the factor is about 6.67, so thickness 0.1 falls in
        /// cell 0 and thickness 0.25 in cell 1.
        /// </summary>
        int FloatThicknessCell(float v)
        {
            return Mathf.FloorToInt(v * thicknessEqualityCellFactor);
        }
    }
}

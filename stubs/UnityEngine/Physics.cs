// Stand-in for UnityEngine's physics and camera (Physics, Ray, RaycastHit, colliders, LayerMask, Camera, Screen): a raycast hits the axis-aligned bounds of enabled colliders, nothing is simulated.
using System;

namespace UnityEngine
{
    public static class Physics
    {
        // Unity's default mask: every layer but Ignore Raycast (2).
        private const int DefaultRaycastLayers = -1 - (1 << 2);

        // The nearest enabled collider of an active object on a layer of the mask whose bounds the
        // ray enters within maxDistance; a box the ray starts in is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            float nearest = maxDistance;
            foreach (GameObject go in Host.Objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    var collider = c as Collider;
                    float distance;
                    if (collider != null && !collider.destroyed && collider.enabled && Enters(ray, collider.bounds, out distance) && distance <= nearest)
                    {
                        nearest = distance;
                        hitInfo.collider = collider;
                        hitInfo.point = ray.origin + ray.direction * distance;
                    }
                }
            }
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        private static bool Enters(Ray ray, Bounds box, out float distance)
        {
            Vector3 min = box.center - box.size * 0.5f;
            Vector3 max = box.center + box.size * 0.5f;
            float[,] slabs = { { ray.origin.x, ray.direction.x, min.x, max.x }, { ray.origin.y, ray.direction.y, min.y, max.y }, { ray.origin.z, ray.direction.z, min.z, max.z } };
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = slabs[i, 0], d = slabs[i, 1], low = slabs[i, 2], high = slabs[i, 3];
                if (d == 0f)
                {
                    if (o < low || o > high)
                    {
                        near = float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (low - o) / d;
                float t2 = (high - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near >= 0f && near <= far;
        }
    }

    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }

        public Vector3 point { get; set; }

        public Collider collider { get; internal set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator LayerMask(int intVal)
        {
            var mask = new LayerMask();
            mask.value = intVal;
            return mask;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public Bounds bounds
        {
            // The box is axis-aligned at the transform position and ignores rotation, whereas
            // Unity's bounds of a rotated collider enclose the rotated box.
            get { return new Bounds(transform.position, Size()); }
        }

        internal virtual Vector3 Size()
        {
            return Vector3.zero;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 Size()
        {
            Vector3 scale = transform.localScale;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                scale.Scale(t.localScale);
            }
            Vector3 s = size;
            s.Scale(scale);
            return s;
        }
    }

    public enum CameraClearFlags
    {
        Depth = 3
    }

    public static class Screen
    {
        public static int width
        {
            // The width and height are fixed here, whereas Unity reports the current size of the
            // window or screen.
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }

    // A perspective camera of 60 degrees vertical field of view; nothing is rendered.
    public class Camera : Behaviour
    {
        private const float HalfFieldOfView = 30f;

        public int cullingMask { get; set; } = -1;

        public Rect pixelRect { get; set; } = new Rect(0f, 0f, Screen.width, Screen.height);

        public CameraClearFlags clearFlags { get; set; }

        public RenderTexture targetTexture { get; set; }

        // The first enabled camera of an active object.
        public static Camera main
        {
            get
            {
                // Any enabled camera qualifies here, whereas Unity's Camera.main returns only an
                // enabled camera tagged "MainCamera".
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Inverse(transform.rotation) * (position - transform.position);
            float h = (float)Math.Tan(HalfFieldOfView * Math.PI / 180.0);
            Vector2 size = pixelRect.size;
            float aspect = size.x / size.y;
            float z = local.z == 0f ? 1e-6f : local.z;
            return new Vector3((local.x / (z * h * aspect) + 1f) * 0.5f * size.x, (local.y / (z * h) + 1f) * 0.5f * size.y, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float h = (float)Math.Tan(HalfFieldOfView * Math.PI / 180.0);
            Vector2 size = pixelRect.size;
            float aspect = size.x / size.y;
            var direction = new Vector3((position.x / size.x * 2f - 1f) * h * aspect, (position.y / size.y * 2f - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * direction);
        }

        public void CopyFrom(Camera other)
        {
            cullingMask = other.cullingMask;
            pixelRect = other.pixelRect;
            clearFlags = other.clearFlags;
            targetTexture = other.targetTexture;
            gameObject.layer = other.gameObject.layer;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>
        /// This does nothing here, whereas Unity renders the camera using the replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag)
        {
        }

        private static Quaternion Inverse(Quaternion q)
        {
            q.x = -q.x;
            q.y = -q.y;
            q.z = -q.z;
            return q;
        }
    }
}

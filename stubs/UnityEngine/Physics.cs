// Stand-in for the game engine's physics queries (box colliders only) and cameras.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
        public Plane(Vector3 normal, Vector3 point) { this.normal = normal.normalized; distance = -Vector3.Dot(this.normal, point); }

        /// <summary>False when the ray runs parallel or points away; enter is then 0 or negative.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float height = -Vector3.Dot(ray.origin, normal) - distance;
            if (Math.Abs(along) < 1e-6f) { enter = 0f; return false; }
            enter = height / along;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    /// <summary>Treated as a world axis-aligned box from the position, lossy scale, centre and size.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public static class Physics
    {
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (count == results.Length) break;
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Vector3 scale = box.transform.lossyScale;
                Vector3 center = box.transform.position + Vector3.Scale(box.center, scale);
                Vector3 half = Vector3.Scale(box.size, scale) * .5f;
                if (Slab(ray, center - half, center + half, out float enter, out Vector3 normal) && enter <= maxDistance)
                    results[count++] = new RaycastHit { point = ray.GetPoint(enter), normal = normal, distance = enter, collider = box };
            }
            return count;
        }

        /// <summary>Entry distance and face normal; a ray starting inside the box does not hit it.</summary>
        private static bool Slab(Ray ray, Vector3 min, Vector3 max, out float enter, out Vector3 normal)
        {
            enter = float.NegativeInfinity; normal = Vector3.zero;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis];
                if (Math.Abs(d) < 1e-9f) { if (o < min[axis] || o > max[axis]) return false; continue; }
                float t0 = (min[axis] - o) / d, t1 = (max[axis] - o) / d;
                if (t0 > t1) { float t = t0; t0 = t1; t1 = t; }
                if (t0 > enter)
                {
                    enter = t0;
                    float sign = d > 0 ? -1f : 1f;
                    normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
                }
                exit = Math.Min(exit, t1);
            }
            return enter >= 0f && enter <= exit;
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, aspect = 16f / 9f;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>()) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((2f * position.x - 1f) * tan * aspect, (2f * position.y - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}

// Stand-in for the Unity engine: plain physics. Colliders are axis-aligned boxes; a Rigidbody moves
// by its velocity each fixed step with no gravity, collision response or damping; triggers report
// when they start, keep on and stop overlapping a box with a Rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// Box reports false for every collider that is not a BoxCollider, so in this stub such
        /// colliders take part in no raycast, sphere overlap or trigger test, unlike Unity, where
        /// each collider shape has its own volume.
        /// </summary>
        internal virtual bool Box(out Vector3 min, out Vector3 max) { min = max = transform.position; return false; }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Box(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position + Vector3.Scale(center, s);
            Vector3 half = Vector3.Scale(size, s) * 0.5f;
            // The box is always axis-aligned: it scales and moves with the transform but ignores
            // its rotation, unlike Unity, where a BoxCollider turns with its transform.
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            min = c - half;
            max = c + half;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public float linearDamping;
        public bool freezeRotation;
        public RigidbodyInterpolation interpolation;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// MovePosition sets the position at once in this stub; in Unity the move is applied during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider trigger, Collider other)> overlaps = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders(int layerMask = ~0)
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in Engine.objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                    if (c is Collider col && col.enabled) list.Add(col);
            }
            return list;
        }

        static bool Inside(Vector3 p, Vector3 min, Vector3 max) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest box within the distance; a box that holds the origin is never hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (Collider col in Colliders(layerMask))
            {
                if (!col.Box(out Vector3 min, out Vector3 max) || Inside(origin, min, max)) continue;
                float enter = 0f, exit = maxDistance;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f)
                    {
                        miss = origin[i] < min[i] || origin[i] > max[i];
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; axis = i; }
                    exit = Math.Min(exit, t2);
                    miss = enter > exit;
                }
                if (miss || axis < 0 || (found && enter >= hitInfo.distance)) continue;
                Vector3 normal = Vector3.zero;
                normal[axis] = dir[axis] > 0 ? -1f : 1f;
                hitInfo = new RaycastHit { point = origin + dir * enter, normal = normal, distance = enter, collider = col };
                found = true;
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Collider col in Colliders(layerMask))
            {
                if (!col.Box(out Vector3 min, out Vector3 max)) continue;
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if ((closest - position).sqrMagnitude <= radius * radius) hits.Add(col);
            }
            return hits.ToArray();
        }

        /// <summary>Boxes are read from the transforms when asked, so there is nothing to push.</summary>
        public static void SyncTransforms() { }

        static bool Overlap(Collider a, Collider b)
        {
            if (!a.Box(out Vector3 amin, out Vector3 amax) || !b.Box(out Vector3 bmin, out Vector3 bmax)) return false;
            for (int i = 0; i < 3; i++)
                if (amax[i] <= bmin[i] || bmax[i] <= amin[i]) return false;
            return true;
        }

        static void Tell(Collider to, string message, Collider other)
        {
            foreach (Component c in to.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && to.gameObject.activeInHierarchy) Engine.Send(mb, message, other);
        }

        /// <summary>One fixed step: bodies move, then trigger messages go to both sides.</summary>
        internal static void Step(float dt)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                Rigidbody rb = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
                if (rb != null) rb.position += rb.linearVelocity * dt;
            }

            List<Collider> all = Colliders();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in all)
            {
                if (!trigger.isTrigger) continue;
                foreach (Collider other in all)
                    if (other != trigger && other.attachedRigidbody != null && other.attachedRigidbody != trigger.attachedRigidbody && Overlap(trigger, other))
                        now.Add((trigger, other));
            }

            foreach (var pair in now)
            {
                string message = overlaps.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                if (!pair.Item1.Live || !pair.Item2.Live) continue;
                Tell(pair.Item1, message, pair.Item2);
                if (pair.Item2.Live) Tell(pair.Item2, message, pair.Item1);
            }
            foreach (var pair in overlaps)
                if (!now.Contains(pair) && pair.trigger.Live && pair.other.Live)
                {
                    Tell(pair.trigger, "OnTriggerExit", pair.other);
                    Tell(pair.other, "OnTriggerExit", pair.trigger);
                }
            overlaps.Clear();
            overlaps.UnionWith(now);
        }
    }
}

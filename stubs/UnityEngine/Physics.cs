// Part of the plain stand-in for the Unity engine (not Unity's code): axis-aligned box colliders,
// raycasts against them, trigger entry, and a character controller that is a single bottom point.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    /// <summary>An axis-aligned box at transform.position + center; rotation and scale are ignored.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal Vector3 min => transform.position + center - size / 2;
        internal Vector3 max => transform.position + center + size / 2;

        internal bool Holds(Vector3 point)
        {
            var (low, high) = (min, max);
            return Enumerable.Range(0, 3).All(i => point[i] >= low[i] && point[i] <= high[i]);
        }

        internal bool HoldsInside(Vector3 point)
        {
            var (low, high) = (min, max);
            return Enumerable.Range(0, 3).All(i => point[i] > low[i] && point[i] < high[i]);
        }
    }

    /// <summary>
    /// Its transform position is its bottom point. Sinking into the top of a box from above (within
    /// a small step) stands it on the top; walking into a box's side stops the horizontal part.
    /// </summary>
    public class CharacterController : Collider
    {
        private const float step = 0.3f;

        /// <summary>Whether the last Move ended standing on a box.</summary>
        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            var from = transform.position;
            var to = from + motion;
            isGrounded = false;
            foreach (var box in Physics.Solid().Where(box => box.HoldsInside(to)))
            {
                if (from.y >= box.max.y - step)
                {
                    to.y = box.max.y;
                    isGrounded = true;
                }
                else
                {
                    to = new Vector3(from.x, to.y, from.z);
                }
            }
            transform.position = to;
        }
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, BoxCollider)> inside = new HashSet<(Collider, BoxCollider)>();

        internal static IEnumerable<BoxCollider> Solid() => Object.FindObjectsOfType<BoxCollider>().Where(box => !box.isTrigger);

        /// <summary>
        /// The nearest non-trigger box on the layer mask within maxDistance; a box holding the
        /// origin is not hit. The normal is that of the face the ray enters.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            var ray = direction.normalized;
            foreach (var box in Solid().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0 && !box.Holds(origin)))
            {
                var (low, high) = (box.min, box.max);
                float near = 0, far = maxDistance;
                var normal = Vector3.zero;
                var hit = true;
                for (var axis = 0; axis < 3 && hit; axis++)
                {
                    if (Mathf.Abs(ray[axis]) < 1e-8f)
                    {
                        hit = origin[axis] >= low[axis] && origin[axis] <= high[axis];
                        continue;
                    }
                    var t1 = (low[axis] - origin[axis]) / ray[axis];
                    var t2 = (high[axis] - origin[axis]) / ray[axis];
                    var entry = System.MathF.Min(t1, t2);
                    if (entry > near)
                    {
                        near = entry;
                        normal = new Vector3(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0) * (ray[axis] > 0 ? -1 : 1);
                    }
                    far = System.MathF.Min(far, System.MathF.Max(t1, t2));
                    hit = near <= far;
                }
                if (hit && near < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { point = origin + ray * near, normal = normal, distance = near };
                }
            }
            return hitInfo.distance <= maxDistance;
        }

        /// <summary>
        /// A character controller or a solid box enters a trigger box when its position passes
        /// inside; both objects' scripts get OnTriggerEnter once per entry.
        /// </summary>
        internal static void CheckTriggers()
        {
            var movers = Object.FindObjectsOfType<Collider>().Where(c => c is CharacterController || (c is BoxCollider && !c.isTrigger)).ToList();
            foreach (var trigger in Object.FindObjectsOfType<BoxCollider>().Where(box => box.isTrigger))
            {
                foreach (var mover in movers.Where(mover => mover.gameObject != trigger.gameObject))
                {
                    if (!trigger.Holds(mover.transform.position))
                    {
                        inside.Remove((mover, trigger));
                    }
                    else if (inside.Add((mover, trigger)))
                    {
                        mover.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(s => PlayerLoop.Send(s, "OnTriggerEnter", trigger));
                        trigger.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(s => PlayerLoop.Send(s, "OnTriggerEnter", mover));
                    }
                }
            }
        }
    }
}

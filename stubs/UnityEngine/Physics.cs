// Stand-in for the Unity engine: 2D physics with axis-aligned boxes. Rigidbody2D velocity moves its
// object each fixed step, Raycast finds the nearest box on the mask's layers, and OnTriggerEnter2D
// goes to both objects when a trigger starts to overlap another collider.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>The project's layer names by number (set by the host beyond Unity's built-in ones).</summary>
        public static readonly string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public int value;

        public static int NameToLayer(string layerName) => Array.IndexOf(LayerNames, layerName);

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(layer => layer >= 0).Aggregate(0, (mask, layer) => mask | 1 << layer);
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        internal virtual (Vector2 min, Vector2 max) Bounds => (transform.position, transform.position);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        public Vector2 offset { get; set; }

        internal override (Vector2 min, Vector2 max) Bounds
        {
            get
            {
                // Rotation and scale of the transform are ignored, so the box is always
                // axis-aligned and exactly size across, unlike Unity, which scales a BoxCollider2D
                // by its transform.
                Vector2 center = (Vector2)transform.position + offset;
                return (center - size / 2, center + size / 2);
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static List<Collider2D> ActiveColliders()
        {
            return Engine.ActiveObjects().SelectMany(go => go.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
        }

        /// <summary>The nearest box along the ray within distance; a ray that starts inside a box hits it at its origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            direction = direction.normalized;
            RaycastHit2D nearest = default;
            foreach (Collider2D collider in ActiveColliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                (Vector2 min, Vector2 max) = collider.Bounds;
                float enter = 0f, exit = distance;
                if (!Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) || !Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit)) continue;
                if (nearest && nearest.distance <= enter) continue;
                nearest = new RaycastHit2D { collider = collider, distance = enter, point = origin + direction * enter };
            }
            return nearest;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-7f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody2D body in Engine.ActiveObjects().SelectMany(go => go.GetComponents<Rigidbody2D>()).ToList())
            {
                // Only the velocity moves the body here, with no gravity and no collision
                // response, whereas Unity's Rigidbody2D also applies gravity and is stopped by
                // solid colliders.
                body.transform.position += (Vector3)(body.velocity * deltaTime);
            }

            List<Collider2D> colliders = ActiveColliders();
            var nowTouching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    // Any overlapping pair with a trigger counts, even when neither object has a
                    // Rigidbody2D, unlike Unity, which sends trigger messages only when one of
                    // them has one; this stub sends no stay or exit messages.
                    if (!(a.isTrigger || b.isTrigger) || !Overlap(a.Bounds, b.Bounds)) continue;
                    nowTouching.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    if (a.gameObject.activeInHierarchy) a.SendMessage("OnTriggerEnter2D", b);
                    if (b.gameObject.activeInHierarchy) b.SendMessage("OnTriggerEnter2D", a);
                }
            }
            touching = nowTouching;
        }

        private static bool Overlap((Vector2 min, Vector2 max) a, (Vector2 min, Vector2 max) b)
        {
            return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
        }
    }
}

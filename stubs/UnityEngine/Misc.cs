// Stand-in for the rest of the engine that the plug-in calls: keys, lights, colliders and a
// ray test, the camera, canvas groups, sprites and materials. Plain fields; no rendering.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, O, LeftAlt }

    /// Key state; the host presses and releases keys between frames.
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> s_downFrame = new Dictionary<KeyCode, int>();

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_held.Add(key)) s_downFrame[key] = Time.frameCount;
            if (!down) s_held.Remove(key);
        }
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        /// True during the frame in which the key went down.
        public static bool GetKeyDown(KeyCode key) => s_downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
    }

    public enum LightType { Directional, Point }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float range = 10f;
        public float intensity = 1f;
        public Color color = Color.white;
    }

    /// A box of the given size around the object's position.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        /// The nearest enabled, active collider on a layer in the mask that the ray meets within
        /// maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (GameObject go in GameObject.s_live)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (!c.enabled) continue;
                    Vector3 min = c.transform.position - c.size * 0.5f, max = c.transform.position + c.size * 0.5f;
                    float near = 0f, far = best;
                    if (!Slab(origin.x, d.x, min.x, max.x, ref near, ref far) ||
                        !Slab(origin.y, d.y, min.y, max.y, ref near, ref far) ||
                        !Slab(origin.z, d.z, min.z, max.z, ref near, ref far)) continue;
                    best = near;
                    hitInfo = new RaycastHit { distance = near, collider = c };
                }
            }
            return hitInfo.collider;
        }

        private static bool Slab(float o, float d, float min, float max, ref float near, ref float far)
        {
            if (Mathf.Abs(d) < 1e-6f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            return near <= far;
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    /// The colour a UI graphic is drawn with on top of its own; a toggle fades its check here.
    public sealed class CanvasRenderer
    {
        private Color m_color = Color.white;
        public Color GetColor() => m_color;
        public void SetAlpha(float alpha) => m_color.a = alpha;
    }

    public sealed class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public sealed class Material : Object
    {
        public Material(string name) { this.name = name; }
    }
}

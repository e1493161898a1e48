/*
 * Stand-in of the host (Unity's physics queries, layers and animator), for running the mod where
 * the game is not. Colliders are axis-aligned boxes; an overlap query finds every live collider
 * whose bounds reach the sphere and whose layer is in the mask. An Animator holds the parameters
 * its controller defines and stores floats for those only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> s_all = new();

        protected Collider()
        {
            s_all.Add(this);
        }

        public abstract Bounds bounds { get; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new(1f, 1f, 1f);

        public override Bounds bounds => new(transform.position + transform.rotation * center, size);
    }

    public sealed class Rigidbody : Component
    {
    }

    public static class Physics
    {
        public const int AllLayers = -1;

        private static readonly HashSet<(int, int)> s_ignored = new();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Overlap(position, radius, layerMask).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            int count = 0;
            foreach (Collider collider in Overlap(position, radius, layerMask).Take(results.Length))
            {
                results[count++] = collider;
            }
            return count;
        }

        private static IEnumerable<Collider> Overlap(Vector3 position, float radius, int layerMask)
        {
            Collider.s_all.RemoveAll(c => !c);
            return Collider.s_all.Where(c =>
                (layerMask & (1 << c.gameObject.layer)) != 0 &&
                (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToList();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            var pair = (Math.Min(collider1.GetInstanceID(), collider2.GetInstanceID()),
                Math.Max(collider1.GetInstanceID(), collider2.GetInstanceID()));
            if (ignore)
            {
                s_ignored.Add(pair);
            }
            else
            {
                s_ignored.Remove(pair);
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            s_ignored.Contains((Math.Min(collider1.GetInstanceID(), collider2.GetInstanceID()),
                Math.Max(collider1.GetInstanceID(), collider2.GetInstanceID())));
    }

    public struct LayerMask
    {
        /// <summary>The layer names this host defines, by layer number.</summary>
        private static readonly string[] s_layerNames =
            { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "character", "item", "piece", "terrain" };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_layerNames, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    public enum AnimatorControllerParameterType
    {
        Float,
        Int,
        Bool,
        Trigger
    }

    public sealed class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public sealed class Animator : Component
    {
        private readonly List<AnimatorControllerParameter> m_parameters = new();
        private readonly Dictionary<int, float> m_floats = new();

        public AnimatorControllerParameter[] parameters => m_parameters.ToArray();

        /// <summary>Defines a parameter, as the animator controller asset would.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            m_parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            if (type == AnimatorControllerParameterType.Float)
            {
                m_floats[StringToHash(name)] = 0f;
            }
        }

        /// <summary>A stable hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return unchecked((int)hash);
        }

        public void SetFloat(int id, float value)
        {
            if (m_floats.ContainsKey(id))
            {
                m_floats[id] = value;
            }
        }

        /// <summary>Moves the float toward the value, reaching it in about dampTime seconds.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            SetFloat(id, current + (value - current) * Mathf.Clamp01(deltaTime / Mathf.Max(deltaTime, dampTime)));
        }

        public float GetFloat(int id) => m_floats.TryGetValue(id, out float value) ? value : 0f;

        public float GetFloat(string name) => GetFloat(StringToHash(name));
    }
}

// Stand-in for the Unity engine's 3D physics types this game names (plain holders, no 3D simulation;
// OverlapSphere tests box colliders); written from the game's calls, not the engine's source.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Collider : Component {
        public bool enabled = true, isTrigger;
        [NonSerialized] internal static readonly List<Collider> all = new List<Collider>();

        public Collider() {
            all.Add(this);
        }

        /// <summary>
        /// The point argument is ignored here: a collider that is not a box counts as a single
        /// point at its transform's position, so OverlapSphere finds it only when that point lies
        /// within the radius, unlike Unity, which tests the collider's own shape.
        /// </summary>
        internal virtual Vector3 ClosestPoint(Vector3 p) => transform.position;
    }

    public class BoxCollider : Collider {
        public Vector3 center, size = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 p) {
            Vector3 l = transform.InverseTransformPoint(p) - center, h = size * 0.5f;
            return transform.TransformPoint(center + new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
        }
    }

    public class Rigidbody : Component {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true, isKinematic;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f) {
            explosionPosition.y -= upwardsModifier;
            Vector3 d = transform.position - explosionPosition;
            float k = explosionRadius > 0f ? Mathf.Clamp01(1f - d.magnitude / explosionRadius) : 1f;
            if (isKinematic || k <= 0f) return;
            velocity += d.normalized * (explosionForce * k * Time.fixedDeltaTime / mass);
        }
    }

    public class Joint : Component {
        public Rigidbody connectedBody;
        public bool enableCollision;
    }

    public class HingeJoint : Joint {
        public bool useSpring;
    }

    public class ConstantForce : Behaviour {
    }

    public class Collision {
        public Collider collider;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public static class Physics {
        public const int AllLayers = -1;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
            Collider.all.RemoveAll(c => c == null);
            return Collider.all.FindAll(c => c.enabled && c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0
                && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }
    }
}

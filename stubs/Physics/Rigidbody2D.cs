// Stand-in for the Unity engine's Rigidbody2D: moved by its velocity (and gravity, forces, drag) at each
// fixed step, no collision response; written from what this game's scripts call, not the engine's source.
using System;

namespace UnityEngine {
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints2D {
        None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7
    }

    public class Rigidbody2D : Component {
        public RigidbodyType2D bodyType;
        public bool simulated = true;
        public float mass = 1f, drag, angularDrag = 0.05f, gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
        [NonSerialized] internal readonly int id;
        [NonSerialized] Vector2 linear, force;
        [NonSerialized] float angular, torque;
        [NonSerialized] Vector2? movePosition;
        [NonSerialized] float? moveRotation;

        public Rigidbody2D() {
            id = Physics2D.Register(this);
        }

        public Vector2 velocity {
            get => linear;
            set => linear = value;
        }

        public float angularVelocity {
            get => angular;
            set => angular = value;
        }

        public bool isKinematic {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public bool freezeRotation {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        public Vector2 position {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        public void MovePosition(Vector2 position) => movePosition = position;
        public void MoveRotation(float angle) => moveRotation = angle;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) linear += force / mass;
            else this.force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angular += torque * InvInertia() * Mathf.Rad2Deg;
            else this.torque += torque;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) {
            AddForce(force, mode);
            // The lever arm is measured from the transform's position, where Unity measures it
            // from the body's centre of mass; for example, force (0, 1) applied 2 units to the
            // right gives torque 2·1 − 0·0 = 2.
            Vector2 arm = position - this.position;
            AddTorque(arm.x * force.y - arm.y * force.x, mode);
        }

        // Box2D-like: a body without collider area doesn't turn under torque.
        float InvInertia() {
            // Inertia here is that of a solid rectangle filling the combined bounds of the
            // attached colliders and the transform's position, m(w²+h²)/12, while Unity works it
            // out from the colliders' real shapes; a 2 by 1 box of mass 1 gives 5/12, so an
            // impulse torque of 1 adds 2.4 rad/s, about 137.5 degrees/s.
            Bounds b = new Bounds(transform.position, Vector3.zero);
            foreach (var c in GetComponentsInChildren<Collider2D>()) {
                if (c.attachedRigidbody == this) b.Encapsulate(c.bounds);
            }
            Vector3 s = b.size;
            float i = mass * (s.x * s.x + s.y * s.y) / 12f;
            return i > 1e-6f ? 1f / i : 0f;
        }

        // p, q: the world position and rotation at the start of the step.
        internal void Integrate(float dt, Vector3 p, Quaternion q) {
            if (bodyType == RigidbodyType2D.Dynamic) {
                linear += (Physics2D.gravity * gravityScale + force / mass) * dt;
                if (torque != 0f) angular += torque * InvInertia() * Mathf.Rad2Deg * dt;
                linear *= 1f / (1f + dt * drag);
                angular *= 1f / (1f + dt * angularDrag);
            }
            force = Vector2.zero;
            torque = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) linear.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) linear.y = 0f;
            if (freezeRotation) angular = 0f;
            Vector2 np = movePosition ?? (Vector2)p + linear * dt;
            transform.position = new Vector3(np.x, np.y, p.z);
            transform.rotation = moveRotation.HasValue ? Quaternion.Euler(0f, 0f, moveRotation.Value) : Quaternion.Euler(0f, 0f, angular * dt) * q;
            movePosition = null;
            moveRotation = null;
        }
    }
}

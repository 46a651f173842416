// Stand-in for the Unity engine's 2D joints: they keep the values they are given (no joint simulation but the
// WheelJoint2D motor step in Physics2D, and an enabled TargetJoint2D pulling its body toward its target);
// connected bodies don't collide unless enableCollision. Written from the game's calls, not the engine's source.
using System;

namespace UnityEngine {
    public struct JointMotor2D {
        public float motorSpeed, maxMotorTorque;
    }

    public abstract class Joint2D : Behaviour {
        public Rigidbody2D connectedBody;
        public bool enableCollision;

        protected Joint2D() {
            Physics2D.Register(this);
        }

        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }

    public class HingeJoint2D : Joint2D { }

    public class WheelJoint2D : Joint2D {
        public bool useMotor;
        public JointMotor2D motor = new JointMotor2D { maxMotorTorque = 10000f };
    }

    public class DistanceJoint2D : Joint2D {
        public float distance = 1f;
    }

    public class TargetJoint2D : Joint2D {
        public Vector2 anchor, target;
        public float frequency = 5f;

        // The target joint's step: while enabled, the body's velocity takes the anchor toward the target at
        // each fixed step, as a stiff spring of this frequency would, without overshooting in one step.
        internal void Pull(float dt) {
            Rigidbody2D rb = attachedRigidbody;
            if (!enabled || !gameObject.activeInHierarchy || !gameObject.scene.IsValid() || rb == null || !rb.simulated || rb.bodyType != RigidbodyType2D.Dynamic) return;
            rb.velocity = (target - (Vector2)transform.TransformPoint(anchor)) * Mathf.Min(2f * Mathf.PI * frequency, 1f / dt);
        }
    }
}

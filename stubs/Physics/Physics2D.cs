// Stand-in for the Unity engine's 2D physics world (Physics2D queries, layer matrix, the fixed step with
// trigger/collision messages); written from what this game's scripts call, not the engine's source.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Step applies no contact forces or separation of its own: the overlaps it finds only become
    /// OnTrigger and OnCollision messages, while Unity's solver also pushes overlapping non-trigger
    /// bodies apart.
    /// </summary>
    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 centroid, point, normal;
        public float distance, fraction;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint2D {
        public Vector2 point, normal;
        public Collider2D collider, otherCollider;
    }

    public class Collision2D {
        public Collider2D collider, otherCollider;
        public Rigidbody2D rigidbody, otherRigidbody;
        public GameObject gameObject;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;

        internal Collision2D(Physics2D.Contact k, bool toA) {
            collider = toA ? k.b : k.a;
            otherCollider = toA ? k.a : k.b;
            rigidbody = toA ? k.bb : k.ba;
            otherRigidbody = toA ? k.ba : k.bb;
            gameObject = (toA ? k.grb ?? k.gb : k.gra ?? k.ga);
            relativeVelocity = Velocity(rigidbody) - Velocity(otherRigidbody);
            // Each collision here always carries exactly one contact point, the one point found by
            // Shape2D.Overlap. Unity can report several, for example two for a box lying flat on
            // the ground.
            contacts = new[] { new ContactPoint2D { point = k.point, normal = toA ? k.normal : -k.normal, collider = collider, otherCollider = otherCollider } };
        }

        static Vector2 Velocity(Rigidbody2D rb) => rb != null ? rb.velocity : Vector2.zero;

        public Transform transform => gameObject != null ? gameObject.transform : null;
    }

    public static class Physics2D {
        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;

        static readonly int[] layerMasks = Enumerable.Repeat(-1, 32).ToArray();
        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly List<Joint2D> joints = new List<Joint2D>();
        static readonly Dictionary<ulong, Contact> contacts = new Dictionary<ulong, Contact>();
        static int lastId;

        static Physics2D() {
            Host.FixedStepped += Step;
        }

        internal static int Register(Collider2D c) {
            colliders.Add(c);
            return ++lastId;
        }

        internal static int Register(Rigidbody2D b) {
            bodies.Add(b);
            return ++lastId;
        }

        internal static void Register(Joint2D j) => joints.Add(j);

        static ulong Key(int a, int b) => a < b ? (ulong)(uint)a << 32 | (uint)b : (ulong)(uint)b << 32 | (uint)a;

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            if (ignore) {
                layerMasks[layer1] &= ~(1 << layer2);
                layerMasks[layer2] &= ~(1 << layer1);
            } else {
                layerMasks[layer1] |= 1 << layer2;
                layerMasks[layer2] |= 1 << layer1;
            }
        }

        public static void SetLayerCollisionMask(int layer, int layerMask) {
            for (int i = 0; i < 32; i++) IgnoreLayerCollision(layer, i, (layerMask & 1 << i) == 0);
        }

        public static int GetLayerCollisionMask(int layer) => layerMasks[layer];

        // In the physics world: enabled, on an active object in a scene (not a prefab asset), its body (if any) simulated.
        static bool Live(Collider2D c, out Rigidbody2D rb) {
            rb = null;
            if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || !c.gameObject.scene.IsValid()) return false;
            rb = c.attachedRigidbody;
            if (rb == null) rb = null;
            return rb == null || rb.simulated;
        }

        // Matching colliders, lowest z first (as the engine orders overlap results).
        static List<(Collider2D c, Shape2D s)> Query(int layerMask, System.Func<Shape2D, bool> test) {
            colliders.RemoveAll(c => c == null);
            var found = new List<(Collider2D c, Shape2D s)>();
            foreach (var c in colliders) {
                if (!Live(c, out _) || (layerMask & 1 << c.gameObject.layer) == 0 || !queriesHitTriggers && c.isTrigger) continue;
                Shape2D s = c.WorldShape();
                if (test == null || test(s)) found.Add((c, s));
            }
            return found.OrderBy(f => f.c.transform.position.z).ToList();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointAll(point, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Query(layerMask, s => s.Contains(point)).Select(f => f.c).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Query(layerMask, s => s.Contains(point, radius)).Select(f => f.c).ToArray();

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) {
            Quaternion q = Quaternion.Euler(0f, 0f, angle);
            Vector2 h = size * 0.5f;
            Vector2 Corner(float x, float y) => point + (Vector2)(q * new Vector3(x, y, 0f));
            var box = new Shape2D(0f, true, new[] { Corner(-h.x, -h.y), Corner(h.x, -h.y), Corner(h.x, h.y), Corner(-h.x, h.y) });
            return Query(layerMask, s => Shape2D.Overlap(s, box, out _, out _)).Select(f => f.c).ToArray();
        }

        static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var (c, s) in Query(layerMask, null)) {
                if (!s.Cast(origin, d, distance, radius, out float t, out Vector2 n)) continue;
                Vector2 centroid = origin + d * t;
                hits.Add(new RaycastHit2D {
                    collider = c, centroid = centroid, point = t == 0f ? origin : centroid - n * radius, normal = n, distance = t,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance
                });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, 0f, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, radius, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, radius, direction, distance, layerMask);

        internal sealed class Contact {
            internal Collider2D a, b;
            internal Rigidbody2D ba, bb;
            internal GameObject ga, gb, gra, grb;
            internal bool trigger, seen;
            internal Vector2 point, normal;
        }

        struct Entry {
            internal Collider2D c;
            internal Shape2D s;
            internal Rigidbody2D rb;
        }

        static RigidbodyType2D Type(Rigidbody2D rb) => rb == null ? RigidbodyType2D.Static : rb.bodyType;

        static bool Pairs(Entry a, Entry b, bool trigger, HashSet<ulong> linked) {
            if (ReferenceEquals(a.rb, b.rb)) return false;
            if ((layerMasks[a.c.gameObject.layer] & 1 << b.c.gameObject.layer) == 0) return false;
            if (a.rb != null && b.rb != null && linked.Contains(Key(a.rb.id, b.rb.id))) return false;
            if (trigger) return Type(a.rb) != RigidbodyType2D.Static || Type(b.rb) != RigidbodyType2D.Static;
            return Type(a.rb) == RigidbodyType2D.Dynamic || Type(b.rb) == RigidbodyType2D.Dynamic;
        }

        static int Depth(Transform t) {
            int d = 0;
            for (t = t.parent; t != null; t = t.parent) d++;
            return d;
        }

        static void Step() {
            foreach (var t in joints.OfType<TargetJoint2D>()) if (t != null) t.Pull(Time.fixedDeltaTime);
            bodies.RemoveAll(b => b == null);
            var moving = bodies.Where(b => b.simulated && b.bodyType != RigidbodyType2D.Static && b.gameObject.activeInHierarchy && b.gameObject.scene.IsValid())
                .OrderBy(b => Depth(b.transform)).ToList();
            var start = moving.Select(b => (p: b.transform.position, q: b.transform.rotation)).ToList();
            var wheels = WheelMotors();
            for (int i = 0; i < moving.Count; i++) moving[i].Integrate(Time.fixedDeltaTime, start[i].p, start[i].q);
            foreach (var (j, local) in wheels) HoldWheel(j, local);

            joints.RemoveAll(j => j == null);
            var linked = new HashSet<ulong>();
            foreach (var j in joints) {
                Rigidbody2D a = j.attachedRigidbody, c = j.connectedBody;
                if (!j.enableCollision && j.enabled && j.gameObject.activeInHierarchy && a != null && c != null) linked.Add(Key(a.id, c.id));
            }

            colliders.RemoveAll(c => c == null);
            var live = new List<Entry>();
            foreach (var c in colliders) {
                if (!Live(c, out Rigidbody2D rb)) continue;
                Shape2D s = c.WorldShape();
                if (!s.Empty) live.Add(new Entry { c = c, s = s, rb = rb });
            }
            live.Sort((x, y) => x.s.lo.x.CompareTo(y.s.lo.x));

            foreach (var k in contacts.Values) k.seen = false;
            var enter = new List<Contact>();
            var stay = new List<Contact>();
            var exit = new List<Contact>();
            for (int i = 0; i < live.Count; i++) {
                Entry a = live[i];
                for (int j = i + 1; j < live.Count && live[j].s.lo.x <= a.s.hi.x; j++) {
                    Entry b = live[j];
                    if (b.s.lo.y > a.s.hi.y || a.s.lo.y > b.s.hi.y) continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (!Pairs(a, b, trigger, linked) || !Shape2D.Overlap(a.s, b.s, out Vector2 point, out Vector2 normal)) continue;
                    ulong key = Key(a.c.id, b.c.id);
                    contacts.TryGetValue(key, out Contact k);
                    if (k != null && k.trigger != trigger) {
                        exit.Add(k);
                        k = null;
                    }
                    if (k == null) {
                        contacts[key] = k = new Contact { a = a.c, trigger = trigger };
                        enter.Add(k);
                    } else {
                        stay.Add(k);
                    }
                    if (!ReferenceEquals(k.a, a.c)) {
                        (a, b) = (b, a);
                        normal = -normal;
                    }
                    k.a = a.c; k.b = b.c; k.ba = a.rb; k.bb = b.rb;
                    k.ga = a.c.gameObject; k.gb = b.c.gameObject;
                    k.gra = a.rb?.gameObject; k.grb = b.rb?.gameObject;
                    k.point = point; k.normal = normal; k.seen = true;
                    a = live[i];
                }
            }
            foreach (var key in contacts.Where(kv => !kv.Value.seen).Select(kv => kv.Key).ToList()) {
                exit.Add(contacts[key]);
                contacts.Remove(key);
            }
            foreach (var k in exit) Send(k, "Exit");
            foreach (var k in enter) Send(k, "Enter");
            foreach (var k in stay) Send(k, "Stay");
        }

        // A used WheelJoint2D motor rolls the body it belongs to along x at the wheel's rim speed (motorSpeed in
        // degrees per second, negative forward); the wheel keeps its place on the body (no suspension).
        static List<(WheelJoint2D j, Vector3 local)> WheelMotors() {
            var held = new List<(WheelJoint2D, Vector3)>();
            foreach (var j in joints.OfType<WheelJoint2D>().Where(x => x != null)) {
                Rigidbody2D a = j.attachedRigidbody, w = j.connectedBody;
                if (!j.enabled || !j.gameObject.activeInHierarchy || !j.gameObject.scene.IsValid() || a == null || w == null || !a.simulated || !w.simulated) continue;
                Collider2D rim = w.GetComponent<Collider2D>();
                if (j.useMotor && rim != null) a.velocity = new Vector2(-j.motor.motorSpeed * Mathf.Deg2Rad * rim.bounds.extents.y, a.velocity.y);
                held.Add((j, a.transform.InverseTransformPoint(w.transform.position)));
            }
            return held;
        }

        static void HoldWheel(WheelJoint2D j, Vector3 local) {
            Rigidbody2D a = j.attachedRigidbody, w = j.connectedBody;
            w.transform.position = a.transform.TransformPoint(local);
            w.velocity = a.velocity;
        }

        static void Send(Contact k, string phase) {
            if (k.trigger) {
                Send(k.ga, k.gra, "OnTrigger" + phase + "2D", k.b);
                Send(k.gb, k.grb, "OnTrigger" + phase + "2D", k.a);
            } else {
                Send(k.ga, k.gra, "OnCollision" + phase + "2D", new Collision2D(k, true));
                Send(k.gb, k.grb, "OnCollision" + phase + "2D", new Collision2D(k, false));
            }
        }

        static void Send(GameObject go, GameObject body, string message, object arg) {
            if (go != null) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && !ReferenceEquals(body, go)) body.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}

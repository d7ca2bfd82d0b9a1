// Stand-in for Unity's physics: Rigidbody (velocity, gravity, constraints), Collider/BoxCollider with world bounds, Collision, Joint/SpringJoint,
// and the step the EngineLoop runs after each FixedUpdate, which moves bodies and sends trigger/collision messages when bounds start or stop overlapping.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Mass stays at 1 here and has no public property, while Unity's Rigidbody.mass can be
        /// set.
        /// </summary>
        internal float m_Mass = 1f;

        public Rigidbody() { PhysicsStep.s_Bodies.Add(this); }

        public Vector3 velocity { get; set; }

        // Radians per second, in world axes.
        public Vector3 angularVelocity { get; set; }

        public bool isKinematic { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public class Collider : Component
    {
        public Collider() { PhysicsStep.s_Colliders.Add(this); }

        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; (object)t != null; t = t.m_Parent)
                {
                    Rigidbody rb = t.m_GameObject.GetComponent<Rigidbody>();
                    if ((object)rb != null) return rb;
                }
                return null;
            }
        }

        // The axis-aligned world box enclosing the collider.
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                Vector3 p = m.MultiplyPoint3x4(corner);
                min = i == 0 ? p : Vector3.Min(min, p);
                max = i == 0 ? p : Vector3.Max(max, p);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    /// <summary>
    /// Only the other collider is carried; Unity's Collision also gives contact points, impulse and
    /// relative velocity.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider collider) { this.collider = collider; }

        // The other collider.
        public Collider collider { get; }
    }

    public class Joint : Component
    {
        [NonSerialized] internal bool m_Configured;

        public Vector3 anchor { get; set; }

        public bool autoConfigureConnectedAnchor { get; set; } = true;

        public Vector3 connectedAnchor { get; set; }

        public Rigidbody connectedBody { get; set; }
    }

    // Pulls its anchor towards the connected anchor (rest length 0), with damping on the relative velocity.
    public class SpringJoint : Joint
    {
        public SpringJoint() { PhysicsStep.s_Springs.Add(this); }

        public float spring { get; set; } = 10f;

        public float damper { get; set; } = 0.2f;
    }

    internal static class PhysicsStep
    {
        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        internal static readonly List<SpringJoint> s_Springs = new List<SpringJoint>();
        static readonly Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        static Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();

        struct Contact
        {
            public Collider a, b;
            public bool trigger;
        }

        static bool Active(Component c) => !c.m_Destroyed && (object)c.m_GameObject != null && EngineLoop.Live(c.m_GameObject);

        internal static void Reset()
        {
            s_Contacts.Clear();
            Prune();
        }

        static void Prune()
        {
            s_Bodies.RemoveAll(c => c.m_Destroyed);
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            s_Springs.RemoveAll(c => c.m_Destroyed);
        }

        internal static void Run(float dt)
        {
            Prune();
            foreach (SpringJoint j in s_Springs.ToArray()) if (Active(j)) Spring(j, dt);
            foreach (Rigidbody rb in s_Bodies.ToArray()) if (Active(rb) && !rb.isKinematic) Move(rb, dt);
            Detect();
        }

        static void Spring(SpringJoint j, float dt)
        {
            Rigidbody rb = j.m_GameObject.GetComponent<Rigidbody>();
            if ((object)rb == null) return;
            Rigidbody other = j.connectedBody;
            Vector3 a = rb.transform.TransformPoint(j.anchor);
            if (j.autoConfigureConnectedAnchor && !j.m_Configured)
                j.connectedAnchor = other ? other.transform.worldToLocalMatrix.MultiplyPoint3x4(a) : a;
            j.m_Configured = true;
            Vector3 b = other ? other.transform.TransformPoint(j.connectedAnchor) : j.connectedAnchor;
            Vector3 relative = (other ? other.velocity : Vector3.zero) - rb.velocity;
            Vector3 force = (b - a) * j.spring + relative * j.damper;
            if (!rb.isKinematic) rb.velocity += force * (dt / rb.m_Mass);
            if (other && !other.isKinematic) other.velocity -= force * (dt / other.m_Mass);
        }

        static void Move(Rigidbody rb, float dt)
        {
            RigidbodyConstraints c = rb.constraints;
            // Gravity pulls on every non-kinematic body, with no drag and no switch to turn it
            // off, while Unity's Rigidbody has useGravity and drag.
            Vector3 v = rb.velocity + s_Gravity * dt;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            rb.velocity = v;
            // The position moves straight by velocity and nothing pushes overlapping bodies apart,
            // so bodies pass through each other; Unity's solver separates colliding bodies.
            rb.transform.position += v * dt;
            Vector3 w = rb.angularVelocity;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            rb.angularVelocity = w;
            float speed = w.magnitude;
            if (speed > 0f) rb.transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * rb.transform.rotation;
        }

        // Pairs of enabled colliders on active objects whose bounds overlap, one side with a Rigidbody
        // (for a collision, one non-kinematic); trigger if either is a trigger. Colliders of one body never pair.
        static void Detect()
        {
            var colliders = new List<Collider>();
            foreach (Collider c in s_Colliders) if (c.enabled && Active(c)) colliders.Add(c);
            int n = colliders.Count;
            var bodies = new Rigidbody[n];
            var bounds = new Bounds[n];
            for (int i = 0; i < n; i++)
            {
                bodies[i] = colliders[i].attachedRigidbody;
                bounds[i] = colliders[i].bounds;
            }
            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < n; i++)
            {
                if ((object)bodies[i] == null) continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || ((object)bodies[j] != null && j < i) || ReferenceEquals(bodies[i], bodies[j])) continue;
                    bool trigger = colliders[i].isTrigger || colliders[j].isTrigger;
                    if (!trigger && bodies[i].isKinematic && ((object)bodies[j] == null || bodies[j].isKinematic)) continue;
                    // Overlap is tested only on the axis-aligned world boxes, so a rotated box can
                    // count as touching where Unity's exact shape test would find no contact.
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    now[Key(colliders[i], colliders[j])] = new Contact { a = colliders[i], b = colliders[j], trigger = trigger };
                }
            }
            Dictionary<long, Contact> before = s_Contacts;
            s_Contacts = now;
            foreach (KeyValuePair<long, Contact> e in now)
            {
                if (before.ContainsKey(e.Key)) continue;
                Contact c = e.Value;
                if (c.trigger)
                {
                    Send(c.a, "OnTriggerEnter", c.b);
                    Send(c.b, "OnTriggerEnter", c.a);
                }
                else
                {
                    Send(c.a, "OnCollisionEnter", new Collision(c.b));
                    Send(c.b, "OnCollisionEnter", new Collision(c.a));
                }
            }
            // Leaving is told only when both colliders are still there: disabling or destroying one tells nothing, as in Unity.
            foreach (KeyValuePair<long, Contact> e in before)
            {
                Contact c = e.Value;
                // Only trigger pairs get an exit message here, and no Stay message is ever sent,
                // while Unity also sends OnCollisionExit, OnCollisionStay and OnTriggerStay.
                if (now.ContainsKey(e.Key) || !c.trigger) continue;
                if (!c.a.enabled || !Active(c.a) || !c.b.enabled || !Active(c.b)) continue;
                Send(c.a, "OnTriggerExit", c.b);
                Send(c.b, "OnTriggerExit", c.a);
            }
        }

        static long Key(Collider a, Collider b)
        {
            int x = Math.Min(a.m_InstanceID, b.m_InstanceID), y = Math.Max(a.m_InstanceID, b.m_InstanceID);
            return ((long)x << 32) | (uint)y;
        }

        // To the scripts of the collider's object and of its Rigidbody's object; disabled scripts get them too, as in Unity.
        static void Send(Collider self, string message, object arg)
        {
            if (!Active(self)) return;
            GameObject go = self.m_GameObject;
            Rigidbody rb = self.attachedRigidbody;
            SendTo(go, message, arg);
            if ((object)rb != null && !ReferenceEquals(rb.m_GameObject, go)) SendTo(rb.m_GameObject, message, arg);
        }

        static void SendTo(GameObject go, string message, object arg)
        {
            if (!EngineLoop.Live(go)) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour b && b.m_Awoken && !b.m_Destroyed) EngineLoop.Call(b, message, arg);
        }
    }
}

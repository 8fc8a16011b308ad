// Stand-in for Unity's physics, input, camera, animation and audio components (UnityEngine).
// Colliders are vertical capsules (a sphere is a capsule of no height); triggers send
// OnTriggerEnter once, OnTriggerStay each step after and OnTriggerExit when apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
        internal virtual float Radius => 0.5f;
        internal virtual float HalfLength => 0;

        internal float Distance(Vector3 point)
        {
            Vector3 c = transform.position;
            float dy = Mathf.Max(0, Mathf.Abs(point.y - c.y) - HalfLength);
            float dx = point.x - c.x, dz = point.z - c.z;
            return Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        internal bool Overlaps(Collider other)
        {
            Vector3 a = transform.position, b = other.transform.position;
            float dy = Mathf.Max(0, Mathf.Abs(a.y - b.y) - HalfLength - other.HalfLength);
            float dx = a.x - b.x, dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz < (Radius + other.Radius) * (Radius + other.Radius);
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Radius => radius;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2;
        internal override float Radius => radius;
        internal override float HalfLength => Mathf.Max(0, height / 2 - radius);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1, drag;
        public bool isKinematic;
        // Off unless the scene turns it on: there is no floor here
        public bool useGravity;
        public RigidbodyConstraints constraints;
        Vector3 Force, Torque;

        public void AddForce(Vector3 force) => Force += force / mass;
        /// <summary>
        /// Torque goes into angular velocity as it is, with no division by mass or inertia, unlike
        /// Unity, which scales it by the body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque) => Torque += torque;

        internal void Step(float dt)
        {
            if (isKinematic) { Force = Torque = Vector3.zero; return; }
            velocity += Force * dt;
            if (useGravity) velocity += Vector3.down * 9.81f * dt;
            angularVelocity += Torque * dt;
            Force = Torque = Vector3.zero;
            velocity *= Mathf.Max(0, 1 - drag * dt);
            if (angularVelocity.magnitude > 7) angularVelocity = angularVelocity.normalized * 7;
            transform.position += velocity * dt;
            if (constraints != RigidbodyConstraints.FreezeRotation)
                transform.rotation = Quaternion.Euler(angularVelocity * dt * Mathf.Rad2Deg) * transform.rotation;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Transform transform => collider?.transform;
    }

    public static class LayerMask
    {
        static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string name)
        {
            // An unknown name is added as a new layer and its index is returned, where Unity
            // returns -1 for a layer that is not defined.
            if (!Names.Contains(name)) Names.Add(name);
            return Names.IndexOf(name);
        }
        public static int GetMask(params string[] names) => names.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() => Engine.SceneObjects().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToList();

        internal static void Step()
        {
            foreach (var rb in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
                rb.Step(Time.fixedDeltaTime);

            var colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Only pairs with a trigger are checked, so solid colliders pass through each
                    // other and no OnCollision messages are sent; nor is a Rigidbody needed here,
                    // whereas Unity sends trigger messages only when one of the pair has one.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra != null && ra == rb) continue;
                    if (a.Overlaps(b)) now.Add((a, b));
                }
            foreach (var pair in now) Dispatch(pair, Touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in Touching.Where(p => !now.Contains(p)).ToList())
                if (!pair.Item1.Destroyed && !pair.Item2.Destroyed) Dispatch(pair, "OnTriggerExit");
            Touching.Clear();
            Touching.UnionWith(now);
        }

        static void Dispatch((Collider A, Collider B) pair, string message)
        {
            foreach (var b in pair.A.gameObject.GetComponents<MonoBehaviour>()) if (!pair.B.Destroyed) Engine.Send(b, message, pair.B);
            foreach (var b in pair.B.gameObject.GetComponents<MonoBehaviour>()) if (!pair.A.Destroyed) Engine.Send(b, message, pair.A);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = float.MaxValue;
            foreach (var c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && c.Distance(origin) >= c.Radius))
            {
                float along = Vector3.Dot(c.transform.position - origin, dir), reach = c.Radius + c.HalfLength;
                // March through the part of the ray near the collider to find where it enters.
                for (float t = Mathf.Max(0, along - reach); t <= Mathf.Min(Mathf.Min(maxDistance, along + reach), best); t += 0.02f)
                    if (c.Distance(origin + dir * t) < c.Radius)
                    {
                        // The march steps by 0.02, so the hit point can lie up to that far past
                        // the surface, where Unity gives the exact point of entry.
                        best = t;
                        hitInfo = new RaycastHit { collider = c, point = origin + dir * t };
                        break;
                    }
            }
            return hitInfo.collider != null;
        }
    }

    public enum KeyCode { Escape, W, A, S, D }

    /// <summary>Input the host sets; Down and Up hold for one frame.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        static readonly HashSet<string> Held = new HashSet<string>(), Pressed = new HashSet<string>(), Released = new HashSet<string>();
        public static Vector3 mousePosition;

        public static void SetAxis(string name, float value) => Axes[name] = value;
        public static void SetButton(string name, bool down)
        {
            if (down && Held.Add(name)) Pressed.Add(name);
            if (!down && Held.Remove(name)) Released.Add(name);
        }
        public static void SetKey(KeyCode key, bool down) => SetButton("key:" + key, down);
        public static void SetMouseButton(int button, bool down) => SetButton("mouse:" + button, down);

        /// <summary>
        /// An axis the host never set reads 0 here, while Unity throws for an axis that is not set
        /// up.
        /// </summary>
        public static float GetAxis(string name) => Axes.TryGetValue(name, out float v) ? v : 0;
        public static bool GetButton(string name) => Held.Contains(name);
        public static bool GetButtonDown(string name) => Pressed.Contains(name);
        public static bool GetButtonUp(string name) => Released.Contains(name);
        public static bool GetKey(KeyCode key) => GetButton("key:" + key);
        public static bool GetKeyDown(KeyCode key) => GetButtonDown("key:" + key);
        public static bool GetMouseButton(int button) => GetButton("mouse:" + button);
        public static bool GetMouseButtonDown(int button) => GetButtonDown("mouse:" + button);
        public static bool GetMouseButtonUp(int button) => GetButtonUp("mouse:" + button);

        internal static void EndFrame() { Pressed.Clear(); Released.Clear(); }
        internal static void Clear() { Axes.Clear(); Held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
        // A top-down view: the screen's x and y are the world's x and z.
        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.z, 0);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }
    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class AudioSource : Behaviour
    {
        public bool mute, loop;
        public float pitch = 1, spatialBlend;
        public bool isPlaying { get; private set; }
        public int PlayCount { get; private set; }
        public void Play() { isPlaying = true; PlayCount++; }
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        public class ClipEvent { public string Parameter, Method; public float Delay; }
        [SerializeField] List<ClipEvent> Events = new List<ClipEvent>();
        readonly Dictionary<string, bool> Bools = new Dictionary<string, bool>();

        // Host side: the scene's animation clips, as events that call a method once a bool turns on.
        public void AddEvent(string parameter, float delay, string method)
            => Events.Add(new ClipEvent { Parameter = parameter, Delay = delay, Method = method });

        public bool GetBool(string name) => Bools.TryGetValue(name, out bool v) && v;
        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            Bools[name] = value;
            if (value && !was) Play(name);
        }

        void Play(string parameter)
        {
            foreach (var e in Events.Where(e => e.Parameter == parameter))
                Engine.Schedule(e.Delay, () => { if (!Destroyed) gameObject.SendMessage(e.Method); });
        }
    }
}

// Plain stand-in for the Unity engine, so that the game's scripts run headless. It holds only the
// members that the scripts call, plus Host: the host's API that runs frames and feeds the mouse.
// Nothing is drawn or played: texts and sounds are printed to the console.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only null tests false in this stub; in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object o) => !(o is null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Starts as null and takes any string in this stub; Unity starts a GameObject as
        /// "Untagged" and throws when it is given a tag that is not defined.
        /// </summary>
        public string tag;
        public int layer;
        public Transform transform;
        public bool activeSelf = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        /// <summary>
        /// Matches the whole name only; Unity's Find also accepts a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => Host.objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value != activeSelf)
                Debug.Log("[" + name + "] " + (value ? "affiché" : "masqué"));
            activeSelf = value;
        }

        /// <summary>
        /// Awake waits for the next Host.Frame in this stub, while Unity runs it inside
        /// AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    /// <summary>
    /// A child's world position and rotation follow its parent's. Scale is not modelled.
    /// </summary>
    public class Transform : Component
    {
        /// <summary>
        /// A plain field here: setting it keeps localPosition, so the world position moves, whereas
        /// Unity's parent setter keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal float resumeAt;
        internal int frame;

        /// <summary>
        /// Runs the routine up to its next yield. null waits one frame.
        /// </summary>
        internal void Step()
        {
            frame = Host.frame;
            if (!routine.MoveNext())
                done = true;
            else
                resumeAt = routine.Current is WaitForSecondsRealtime w ? Time.time + w.waitTime : 0;
        }
    }

    public class WaitForSecondsRealtime
    {
        public float waitTime;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Host.coroutines.Where(c => c.owner == this))
                c.done = true;
        }

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke() => Host.invokes.RemoveAll(i => i.target == this);

        public static void print(object message) => Debug.Log(message);

        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    /// <summary>
    /// Not Unity's: the host's API. One Frame runs Awake, Start and Update, then the coroutine
    /// steps and Invokes that are due, then advances simulated time. Random has a fixed seed.
    /// </summary>
    public static class Host
    {
        public const float deltaTime = .02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static int frame;

        /// <summary>
        /// Empties the scene, time, input, saved prefs and reseeds Random.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            frame = 0;
            Time.time = 0;
            Random.rng = new System.Random(1);
            PlayerPrefs.DeleteAll();
            Input.mousePosition = Vector3.zero;
            Input.down = Input.up = false;
        }

        public static void Frame()
        {
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> behaviours = Active<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.awake))
            {
                b.awake = true;
                b.Call("Awake");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in behaviours)
                b.Call("Update");
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.frame < frame && Time.time >= c.resumeAt)
                    c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                if (invokes.Remove(i))
                    i.target.Call(i.method);
            }
            Time.time += deltaTime;
            frame++;
            Input.down = Input.up = false;
        }

        /// <summary>
        /// The components of type T on the objects that are active in the hierarchy.
        /// </summary>
        internal static IEnumerable<T> Active<T>() where T : Component => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += deltaTime)
                Frame();
        }

        public static void MouseDown(Vector3 at)
        {
            Input.mousePosition = at;
            Input.down = true;
        }

        public static void MouseMove(Vector3 to) => Input.mousePosition = to;

        public static void MouseUp() => Input.up = true;
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s a frame, whereas Unity measures each frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = Host.deltaTime;
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static bool down, up;
        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only button 0 is modelled; other buttons never report a press, unlike in Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;

        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }

    public static class Random
    {
        internal static System.Random rng = new System.Random(1);

        /// <summary>
        /// NextDouble stays below 1, so max is never returned, while Unity's float Range includes
        /// it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                    v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.magnitude > 1);
                return v;
            }
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Held in memory only and cleared by Host.Reset; Unity saves them across runs.
        /// </summary>
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;

        public static void DeleteAll() => values.Clear();
    }

    /// <summary>
    /// Unity gives null for a path it has no asset for.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The art and sounds are missing: every path gives a blank asset of that name.
        /// </summary>
        public static T Load<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class Mathf
    {
        public const float PI = (float)System.Math.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI, Infinity = float.PositiveInfinity;

        public static float Sin(float f) => (float)System.Math.Sin(f);
        public static float Cos(float f) => (float)System.Math.Cos(f);
        public static float Asin(float f) => (float)System.Math.Asin(f);
        public static float Atan2(float y, float x) => (float)System.Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)System.Math.Sqrt(f);
        public static float Sign(float f) => f >= 0 ? 1 : -1;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        /// <summary>
        /// Gradient noise on the integer lattice, in 0..1.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)System.Math.Floor(x), yi = (int)System.Math.Floor(y);
            float xf = x - xi, yf = y - yi;
            float u = xf * xf * xf * (xf * (xf * 6 - 15) + 10), v = yf * yf * yf * (yf * (yf * 6 - 15) + 10);
            float bottom = Lerp(Gradient(xi, yi, xf, yf), Gradient(xi + 1, yi, xf - 1, yf), u);
            float top = Lerp(Gradient(xi, yi + 1, xf, yf - 1), Gradient(xi + 1, yi + 1, xf - 1, yf - 1), u);
            return Clamp01(Lerp(bottom, top, v) * .5f + .5f);
        }

        static float Gradient(int xi, int yi, float x, float y)
        {
            int h = (xi * 73856093 ^ yi * 19349663) & 3;
            return ((h & 1) == 0 ? x : -x) + ((h & 2) == 0 ? y : -y);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => Mathf.Sqrt(Dot(this, this));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    }

    /// <summary>
    /// Euler angles in degrees, applied z, then x, then y, and read back in 0..360, as in Unity.
    /// </summary>
    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion Euler(Vector3 e) => Axis(Vector3.up, e.y) * Axis(Vector3.right, e.x) * Axis(Vector3.forward, e.z);

        static Quaternion Axis(Vector3 a, float degrees)
        {
            float s = Mathf.Sin(degrees * Mathf.Deg2Rad / 2);
            return new Quaternion(a.x * s, a.y * s, a.z * s, Mathf.Cos(degrees * Mathf.Deg2Rad / 2));
        }

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, u = this * Vector3.up, r = this * Vector3.right;
                return new Vector3(Wrap(Mathf.Asin(Mathf.Clamp(-f.y, -1, 1))), Wrap(Mathf.Atan2(f.x, f.z)), Wrap(Mathf.Atan2(r.y, u.y)));
            }
        }

        static float Wrap(float radians) => ((radians * Mathf.Rad2Deg) % 360 + 360) % 360;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Linear between keys, flat outside them.
    /// </summary>
    public class AnimationCurve
    {
        Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Unity eases between keys by their tangents; this stub draws straight lines, so values
        /// between keys differ.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = .5f;
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest sphere collider of an active object, on a layer that layerMask holds, that the
        /// ray enters within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (SphereCollider c in Host.Active<SphereCollider>().Where(s => (layerMask & (1 << s.gameObject.layer)) != 0))
            {
                Vector3 toCenter = c.transform.position - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction);
                float inside = c.radius * c.radius - (Vector3.Dot(toCenter, toCenter) - along * along);
                float distance = along - Mathf.Sqrt(inside);
                if (inside >= 0 && distance >= 0 && distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = distance };
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>
    /// An orthographic camera looking along its forward axis, 100 pixels to a world unit, with its
    /// axis at the centre of an 800 by 600 screen.
    /// </summary>
    public class Camera : Component
    {
        const float pixelsPerUnit = 100, centerX = 400, centerY = 300;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(centerX + p.x * pixelsPerUnit, centerY + p.y * pixelsPerUnit, p.z);
        }

        /// <summary>
        /// Every ray runs along the camera's forward axis, as for an orthographic Unity camera; a
        /// Unity camera is perspective by default.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 offset = new Vector3((pos.x - centerX) / pixelsPerUnit, (pos.y - centerY) / pixelsPerUnit, 0);
            return new Ray { origin = transform.position + transform.rotation * offset, direction = transform.rotation * Vector3.forward };
        }
    }

    public class Light : Component
    {
        public float intensity = 1;
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Emits nothing, unlike Unity.
        /// </summary>
        public void Play() { }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Plays nothing: Play and Stop print the clip's name. A clip that is not looping plays for its
    /// length, which is 0 for the blank clips of Resources.Load.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        bool playing;
        float startTime;

        /// <summary>
        /// The clip length is not scaled by pitch here, as it is in Unity.
        /// </summary>
        public bool isPlaying => playing && (loop || Time.time < startTime + clip.length);

        public void Play()
        {
            playing = true;
            startTime = Time.time;
            Debug.Log("(son) " + clip.name);
        }

        public void Stop()
        {
            if (isPlaying)
                Debug.Log("(son arrêté) " + clip.name);
            playing = false;
        }
    }
}

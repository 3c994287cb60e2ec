// Stand-in for the Unity engine (UnityEngine), not the engine: a plain scene of objects and components,
// the frame loop, the devices and time, so that the game's scripts run without Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine;

interface ICopy { object Copy(); }

public class Object
{
    public string name;
    internal bool destroyed;

    // A destroyed object equals null, as in the engine.
    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Only a GameObject can be copied here; Unity also instantiates a component by copying its
    /// object.
    /// </summary>
    public static Object Instantiate(Object original) => ((GameObject)original).Copy();
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = ((GameObject)original).Copy();
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }
    /// <summary>
    /// The object goes at once, where Unity destroys it after the current Update loop.
    /// </summary>
    public static void Destroy(Object obj) => obj?.Remove();
    internal virtual void Remove() => destroyed = true;
    public static void DontDestroyOnLoad(Object target) { }
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => GameObject.scene.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    internal static List<GameObject> scene = new List<GameObject>();
    internal List<Component> components = new List<Component>();
    public int layer;
    public bool activeSelf { get; private set; } = true;
    public Transform transform;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = AddComponent<Transform>();
        scene.Add(this);
    }
    public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());
    Component Attach(Component c)
    {
        c.gameObject = this;
        components.Add(c);
        return c;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// With no hierarchy, only this object's own components are searched; Unity also searches the
    /// children.
    /// </summary>
    public T GetComponentInChildren<T>() => GetComponent<T>();
    public T[] GetComponentsInChildren<T>() => components.OfType<T>().ToArray();
    public void SetActive(bool value) => activeSelf = value;

    internal override void Remove()
    {
        base.Remove();
        scene.Remove(this);
        foreach (Component c in components.ToArray()) c.Remove();
    }

    // Field by field: references to this object's own components point at the copy's; network variables,
    // materials, arrays and lists are copied afresh.
    internal GameObject Copy()
    {
        GameObject copy = new GameObject(name) { layer = layer, activeSelf = activeSelf };
        copy.components.Clear();
        var map = new Dictionary<object, object> { [this] = copy };
        foreach (Component c in components) map[c] = copy.Attach(c.Clone());
        foreach (Component c in copy.components)
            for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v == null) continue;
                    if (map.TryGetValue(v, out object own)) f.SetValue(c, own);
                    else if (v is ICopy i) f.SetValue(c, i.Copy());
                    else if (v is Array a) f.SetValue(c, a.Clone());
                    else if (v is IList) f.SetValue(c, Activator.CreateInstance(v.GetType(), v));
                }
        copy.transform = copy.GetComponent<Transform>();
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal Component Clone() => (Component)MemberwiseClone();
    internal override void Remove()
    {
        base.Remove();
        gameObject.components.Remove(this);
    }
}

public class Behaviour : Component { public bool enabled = true; }

public class MonoBehaviour : Behaviour
{
    internal bool started;
    /// <summary>
    /// Returns nothing, where Unity returns a Coroutine that StopCoroutine can use.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 forward => rotation * Vector3.forward;
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
}

public class RectTransform : Transform { public Vector2 anchoredPosition, sizeDelta; }

public class Canvas : Behaviour { public int sortingOrder; }

// Orthographic: the screen's height spans twice orthographicSize.
public class Camera : Behaviour
{
    public float orthographicSize = 5f;
    float Scale => Screen.height / 2f / orthographicSize;

    public Ray ScreenPointToRay(Vector3 p)
    {
        Quaternion r = transform.rotation;
        return new Ray(transform.position + r * Vector3.right * ((p.x - Screen.width / 2f) / Scale) + r * Vector3.up * ((p.y - Screen.height / 2f) / Scale), r * Vector3.forward);
    }
    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        Quaternion r = transform.rotation;
        Vector3 d = p - transform.position;
        return new Vector3(Screen.width / 2f + Vector3.Dot(d, r * Vector3.right) * Scale, Screen.height / 2f + Vector3.Dot(d, r * Vector3.up) * Scale, Vector3.Dot(d, r * Vector3.forward));
    }
}

public class AudioListener : Behaviour { }

public class AudioClip : Object { }

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// isPlaying stays true after Play; in Unity it turns false when the clip ends.
    /// </summary>
    public void Play() => isPlaying = clip != null;
}

public class Material : ICopy
{
    Dictionary<string, object> values = new Dictionary<string, object>();
    public void SetColor(string name, Color value) => values[name] = value;
    public Color GetColor(string name) => (Color)values.GetValueOrDefault(name, default(Color));
    public void SetFloat(string name, float value) => values[name] = value;
    public float GetFloat(string name) => (float)values.GetValueOrDefault(name, 0f);
    object ICopy.Copy() => new Material { values = new Dictionary<string, object>(values) };
}

public class SkinnedMeshRenderer : Component { public Material material = new Material(); }

public class Collider : Behaviour { }

public class BoxCollider : Collider { public Vector3 center, size = new Vector3(1, 1, 1); }

public static class Physics
{
    /// <summary>
    /// The mask ~0 takes every layer, while Unity's default mask leaves out the Ignore Raycast
    /// layer.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, Mathf.Infinity, ~0);

    // The nearest enabled box (axis-aligned) on an active object whose layer is in the mask.
    public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
    {
        hit = default;
        foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
        {
            if (!box.enabled || (layerMask & 1 << box.gameObject.layer) == 0) continue;
            Vector3 min = box.transform.position + box.center - box.size / 2, max = min + box.size;
            // near starts at 0, so a ray whose origin is inside a box hits it at that origin,
            // where Unity ignores a collider that holds the ray's origin.
            float near = 0, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (d == 0 && (o < min[i] || o > max[i])) far = -1;
                if (d == 0) continue;
                near = Math.Max(near, Math.Min((min[i] - o) / d, (max[i] - o) / d));
                far = Math.Min(far, Math.Max((min[i] - o) / d, (max[i] - o) / d));
            }
            if (near > far) continue;
            maxDistance = near;
            hit = new RaycastHit { point = ray.origin + ray.direction * near, collider = box };
        }
        return hit.collider != null;
    }
}

public enum KeyCode { A, F, F1, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1 }

public static class Input
{
    static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
    static float scroll;
    public static Vector3 mousePosition { get; set; }
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    /// <summary>
    /// Only the scroll wheel axis is read; any other name gives 0, where Unity reads the axes set
    /// up in its Input Manager.
    /// </summary>
    public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0f;

    // For the host: a key or mouse button goes down or up, the wheel turns.
    public static void SetKey(KeyCode key, bool pressed)
    {
        if (pressed ? held.Add(key) : held.Remove(key)) (pressed ? down : up).Add(key);
    }
    public static void SetScroll(float value) => scroll = value;
    internal static void EndFrame()
    {
        down.Clear();
        up.Clear();
        scroll = 0;
    }
}

/// <summary>
/// The screen is fixed at 800 by 600, where Unity reports the window's size.
/// </summary>
public static class Screen
{
    public static int width => 800;
    public static int height => 600;
}

public static class Cursor { public static bool visible { get; set; } }

public static class Time
{
    static DateTime start = DateTime.Now;
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float realtimeSinceStartup => (float)(DateTime.Now - start).TotalSeconds;
}

public static class Application
{
    public static string version => "0.1.0";
    public static string unityVersion => "engine stand-in";
    public static string dataPath => AppContext.BaseDirectory;
    public static event Action quitting;
    /// <summary>
    /// Only raises quitting; the process keeps running, where Unity closes the player.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}

/// <summary>
/// The machine's name, not the hardware-based id Unity gives.
/// </summary>
public static class SystemInfo { public static string deviceUniqueIdentifier => Environment.MachineName; }

public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

public static class Resources
{
    static Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
    public static Object Load(string path) => prefabs.GetValueOrDefault(path);

    // For the host: the prefab leaves the scene and is kept under its path.
    public static void Register(string path, GameObject prefab)
    {
        GameObject.scene.Remove(prefab);
        prefabs[path] = prefab;
    }
}

public class WaitForSeconds
{
    internal float left;
    public WaitForSeconds(float seconds) => left = seconds;
}

public class WaitUntil
{
    internal Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
}

public class Ping
{
    Task<PingReply> reply;
    public Ping(string address) => reply = new System.Net.NetworkInformation.Ping().SendPingAsync(address, 1000);
    public bool isDone => reply.IsCompleted;
    public int time => reply.IsCompletedSuccessfully && reply.Result.Status == IPStatus.Success ? (int)reply.Result.RoundtripTime : -1;
}

public class SerializeField : Attribute { }

public class Header : Attribute { public Header(string header) { } }

// For the host: the engine's loop.
public static class Engine
{
    static List<(MonoBehaviour owner, IEnumerator steps)> routines = new List<(MonoBehaviour, IEnumerator)>();

    internal static void Run(MonoBehaviour owner, IEnumerator steps)
    {
        if (Next(steps)) routines.Add((owner, steps));
    }

    // One frame: Start once, then Update, for each enabled behaviour on an active object; then the coroutines.
    public static void Frame(float seconds)
    {
        Time.deltaTime = Time.unscaledDeltaTime = seconds;
        StartAll();
        Each(b => Call(b, "Update"));
        StartAll();
        foreach (var r in routines.ToArray())
            if (r.owner.destroyed || Ready(r.steps.Current, seconds) && !Next(r.steps)) routines.Remove(r);
        Input.EndFrame();
    }

    public static void Clear()
    {
        foreach (GameObject g in GameObject.scene.ToArray()) Object.Destroy(g);
    }

    static void StartAll() => Each(b =>
    {
        if (b.started) return;
        b.started = true;
        Call(b, "Start");
    });

    static void Each(Action<MonoBehaviour> act)
    {
        foreach (MonoBehaviour b in GameObject.scene.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>())
            if (!b.destroyed && b.enabled && b.gameObject.activeSelf) act(b);
    }

    // An exception is logged and the frame goes on, as in the engine.
    static void Call(MonoBehaviour b, string method)
    {
        try { b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null); }
        catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
    }

    static bool Ready(object wait, float seconds) => wait switch
    {
        WaitForSeconds w => (w.left -= seconds) < 1e-4f,
        WaitUntil w => w.predicate(),
        _ => true
    };

    static bool Next(IEnumerator steps)
    {
        try { return steps.MoveNext(); }
        catch (Exception e) { Debug.Log(e); return false; }
    }
}

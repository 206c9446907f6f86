// A plain stand-in for the Unity engine, which these machines lack: only the members that the project
// calls. Colliders are axis-aligned boxes; bodies don't collide. Scene is the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public float sqrMagnitude => x * x + y * y;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector2 operator *(Vector2 v, float f) => new(v.x * f, v.y * f);
    public static Vector2 operator /(Vector2 v, float f) => new(v.x / f, v.y / f);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    /// <summary>
    /// Any index but 0 or 1 gives z here; Unity throws for an index outside 0 to 2.
    /// </summary>
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public Vector3 eulerAngles;
    public static Quaternion Euler(float x, float y, float z) => new() { eulerAngles = new(x, y, z) };

    // Turns about x, then y; nothing here turns about z.
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var r = q.eulerAngles * (1 / Mathf.Rad2Deg);
        float s = MathF.Sin(r.x), c = MathF.Cos(r.x);
        v = new(v.x, v.y * c - v.z * s, v.y * s + v.z * c);
        (s, c) = (MathF.Sin(r.y), MathF.Cos(r.y));
        return new(v.x * c + v.z * s, v.y, v.z * c - v.x * s);
    }
}

public static class Mathf
{
    public const float Rad2Deg = 180 / MathF.PI;
    public static float Abs(float f) => MathF.Abs(f);
    public static float Clamp(float value, float min, float max) => MathF.Min(MathF.Max(value, min), max);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float DeltaAngle(float current, float target) => MathF.IEEERemainder(target - current, 360);
}

// One frame is one fixed step.
public static class Time { public static float deltaTime => 0.02f; }

public class Object
{
    public string name;
    internal bool destroyed;
    public static T FindObjectOfType<T>() where T : Object => Scene.All<T>().FirstOrDefault();
    // A destroyed object is null.
    static bool Dead(Object o) => o is null || o.destroyed;
    public static implicit operator bool(Object o) => !Dead(o);
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
}

public class GameObject : Object
{
    /// <summary>
    /// Any string is taken as a tag and it starts null in this stub; Unity starts it at Untagged
    /// and throws when it is set to a tag the project doesn't define.
    /// </summary>
    public string tag;
    public Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        Scene.objects.Add(this);
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    // What [RequireComponent] names comes first; then Awake.
    Component AddComponent(Type type)
    {
        foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (!components.Any(required.type.IsInstanceOfType))
                AddComponent(required.type);
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        component.name = name;
        components.Add(component);
        Scene.Send(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public bool CompareTag(string tag) => this.tag == tag;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.CompareTag(tag);
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 forward => rotation * Vector3.forward;
}

public class MonoBehaviour : Component
{
    internal bool started;
    internal readonly List<IEnumerator> routines = new();

    // Runs to the first yield; the scene resumes it at the end of each frame.
    public void StartCoroutine(string methodName)
    {
        var routine = (IEnumerator)Scene.Send(this, methodName);
        if (routine.MoveNext())
            routines.Add(routine);
    }
}

public class Rigidbody : Component { public Vector3 velocity; public bool useGravity = true; }

public class Collider : Component
{
    public bool isTrigger;
    public Vector3 center, size = new(1, 1, 1);
    internal Vector3 min => transform.position + center + size * -0.5f;
    internal Vector3 max => transform.position + center + size * 0.5f;
}

public class BoxCollider : Collider { }
public class CapsuleCollider : Collider { }
public class WaitForEndOfFrame { }
public class UnityException : Exception { }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent(Type type) : Attribute { public Type type = type; }

public struct RaycastHit
{
    public Vector3 point;
    public float distance;
    public Collider collider;
}

public static class Physics
{
    public static Vector3 gravity = new(0, -9.81f, 0);

    // The nearest collider along the ray, passing over any that holds the origin.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        direction = direction * (1 / direction.magnitude);
        foreach (var collider in Scene.All<Collider>())
        {
            float near = float.NegativeInfinity, far = maxDistance;
            for (var i = 0; i < 3; i++)
            {
                float a = (collider.min[i] - origin[i]) / direction[i], b = (collider.max[i] - origin[i]) / direction[i];
                near = MathF.Max(near, MathF.Min(a, b));
                far = MathF.Min(far, MathF.Max(a, b));
            }
            if (near >= 0 && near <= far)
                (hitInfo, maxDistance) = (new() { point = origin + direction * near, distance = near, collider = collider }, near);
        }
        return hitInfo.collider != null;
    }
}

public enum KeyCode { Escape }

public static class Input
{
    // The host's part: what is held (buttons at 1) this frame and the one before.
    public static Dictionary<string, float> held = new(), last = new();
    /// <summary>
    /// Axes are raw here and an unknown name reads as 0 or not held; Unity smooths keyboard axes
    /// and throws for a name not set up in its input manager.
    /// </summary>
    public static float GetAxis(string axisName) => held.GetValueOrDefault(axisName);
    public static bool GetButton(string buttonName) => held.ContainsKey(buttonName);
    public static bool GetButtonDown(string buttonName) => GetButton(buttonName) && !last.ContainsKey(buttonName);
    public static bool GetButtonUp(string buttonName) => !GetButton(buttonName) && last.ContainsKey(buttonName);
    public static bool GetKeyDown(KeyCode key) => GetButtonDown(key.ToString());
}

public static class Application
{
    public static bool quitRequested; // the host's part
    public static void Quit() => quitRequested = true;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
}

// The host's part, no part of Unity's API: the scene's objects and its frames.
public static class Scene
{
    public static readonly List<GameObject> objects = new();
    internal static IEnumerable<T> All<T>() => objects.SelectMany(o => o.components).OfType<T>();

    // Destroys every object, as a new scene does; forgets the last input and a quit.
    public static void Reset()
    {
        foreach (var o in objects.Concat<Object>(All<Component>()))
            o.destroyed = true;
        objects.Clear();
        Input.last.Clear();
        Application.quitRequested = false;
    }

    // Messages go by name, to private methods too, as Unity sends them.
    internal static object Send(Component component, string message, params object[] args) =>
        component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, args);

    // One frame in Unity's order.
    public static void Frame()
    {
        var behaviours = All<MonoBehaviour>().ToList();
        foreach (var behaviour in behaviours.Where(b => !b.started))
        {
            behaviour.started = true;
            Send(behaviour, "Start");
        }
        behaviours.ForEach(b => Send(b, "FixedUpdate"));
        foreach (var body in All<Rigidbody>())
        {
            if (body.useGravity)
                body.velocity += Physics.gravity * Time.deltaTime;
            body.transform.position += body.velocity * Time.deltaTime;
            var own = body.GetComponent<Collider>();
            // OnTriggerStay goes only to the body's own behaviours here; Unity sends it to the
            // trigger's object too.
            foreach (var trigger in All<Collider>().Where(t => t.isTrigger && Enumerable.Range(0, 3).All(i => own.min[i] <= t.max[i] && t.min[i] <= own.max[i])))
                foreach (var behaviour in body.gameObject.components.OfType<MonoBehaviour>())
                    Send(behaviour, "OnTriggerStay", trigger);
        }
        behaviours.ForEach(b => Send(b, "LateUpdate"));
        // A routine that yields anything but WaitForEndOfFrame is dropped here; Unity resumes it,
        // after a yield of null on the next frame.
        behaviours.ForEach(b => b.routines.RemoveAll(r => !(r.Current is WaitForEndOfFrame && r.MoveNext())));
        Input.last = new(Input.held);
    }
}

// Stand-in for Unity's engine (UnityEngine): the clock, and the scene of game objects with their
// components. Objects live in one list; a destroyed one compares equal to null, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
}

public class Object
{
    internal bool destroyed;

    public string name { get; set; }

    private static bool Alive(Object o) => o is not null && !o.destroyed;

    public static bool operator ==(Object a, Object b) => Alive(a) ? Alive(b) && ReferenceEquals(a, b) : !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    /// <summary>
    /// Plain reference equality, unlike Unity, whose Equals treats a destroyed object as equal to
    /// null, as == does.
    /// </summary>
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.Live.Where(go => go.activeInHierarchy).SelectMany(go => go.Components).OfType<T>().ToArray();

    /// <summary>Keeps the object's root through scene switches.</summary>
    public static void DontDestroyOnLoad(Object target) =>
        (target as GameObject ?? ((Component)target).gameObject).transform.Root.gameObject.kept = true;

    /// <summary>Destroys the object with its components and children, as a scene switch does.</summary>
    internal static void Destroy(GameObject go)
    {
        // Destruction takes effect at once here, unlike Unity's Destroy, which waits until the end
        // of the frame.
        foreach (var child in go.transform.children.ToList())
            Destroy(child.gameObject);
        go.Components.ForEach(c => c.destroyed = true);
        go.transform.destroyed = go.destroyed = true;
        go.transform.parent?.children.Remove(go.transform);
        GameObject.Live.Remove(go);
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> Live = new();
    internal readonly List<Component> Components = new();
    internal bool kept;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Live.Add(this);
    }

    public Transform transform { get; private set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component
    {
        // A UI element lives on a RectTransform, which takes the plain Transform's place.
        if ((typeof(UI.Graphic).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(Canvas)) && transform is not RectTransform)
        {
            var rect = new RectTransform { gameObject = this, localPosition = transform.localPosition };
            rect.children.AddRange(transform.children);
            rect.children.ForEach(c => c.parent = rect);
            var parent = transform.parent;
            parent?.children.Remove(transform);
            transform = rect;
            rect.SetParent(parent, false);
        }
        var component = Activator.CreateInstance<T>();
        component.gameObject = this;
        component.name = name;
        Components.Add(component);
        return component;
    }

    public T GetComponent<T>() => transform is T t ? t : Components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();

    public Transform parent { get; internal set; }
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = new(1f, 1f, 1f);

    internal Transform Root => parent is null ? this : parent.Root;

    /// <summary>
    /// Only the parents' offsets add up and their scale is ignored, unlike Unity, where parent
    /// rotation and scale also apply.
    /// </summary>
    public Vector3 position
    {
        get => parent is null ? localPosition : parent.position + localPosition;
        set => localPosition = parent is null ? value : value - parent.position;
    }

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        var world = position;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays)
            position = world;
    }

    /// <summary>
    /// Matches direct children by exact name only, unlike Unity's Find, which also takes a
    /// slash-separated path.
    /// </summary>
    public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; }
    public Vector2 anchorMax { get; set; }
    public Vector2 offsetMin { get; set; }
    public Vector2 offsetMax { get; set; }
    public Vector2 pivot { get; set; }
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; }
}

public class Behaviour : Component
{
}

/// <summary>
/// Unity's MonoBehaviour has no Update to override, and the engine calls one found by name, while
/// here it is a virtual that subclasses override.
/// </summary>
public class MonoBehaviour : Behaviour
{
    /// <summary>Called once a frame while the object is active, by the frame loop.</summary>
    protected internal virtual void Update()
    {
    }
}

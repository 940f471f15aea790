// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour)
// and the inspector attributes. Lifecycle work (messages, destroy, clone, coroutines, invokes) is done in Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    private static int nextId;
    private readonly int instanceId = ++nextId;
    private string objectName = "";
    internal bool destroyed;

    public string name
    {
        get
        {
            Component c = this as Component;
            return c != null ? c.gameObject.name : objectName;
        }
        set
        {
            Component c = this as Component;
            if (c != null)
                c.gameObject.name = value;
            else
                objectName = value;
        }
    }

    public int GetInstanceID()
    {
        return instanceId;
    }

    public static void Destroy(Object obj)
    {
        Engine.Destroy(obj, 0f);
    }

    public static void Destroy(Object obj, float t)
    {
        Engine.Destroy(obj, t);
    }

    public static void DestroyImmediate(Object obj)
    {
        Engine.DestroyNow(obj);
    }

    /// <summary>
    /// Empty body: nothing is marked here, unlike Unity, which keeps the object alive across scene
    /// loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    public static Object Instantiate(Object original)
    {
        return Engine.Clone(original, null, false, Vector3.zero, Quaternion.identity);
    }

    public static Object Instantiate(Object original, Transform parent)
    {
        return Engine.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
    }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        return Engine.Clone(original, null, true, position, rotation);
    }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
    {
        return Engine.Clone(original, parent, true, position, rotation);
    }

    public static T Instantiate<T>(T original) where T : Object
    {
        return (T)Instantiate((Object)original);
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        return (T)Instantiate((Object)original, parent);
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        return (T)Instantiate((Object)original, position, rotation);
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
    {
        return (T)Instantiate((Object)original, position, rotation, parent);
    }

    public static T FindObjectOfType<T>() where T : Object
    {
        foreach (GameObject go in Engine.objects)
        {
            if (go.destroyed || !go.activeInHierarchy)
                continue;
            if (go is T)
                return go as T;
            foreach (Component c in go.components)
            {
                if (c is T && !c.destroyed)
                    return c as T;
            }
        }
        return null;
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
        List<T> result = new List<T>();
        foreach (GameObject go in Engine.objects)
        {
            if (go.destroyed || !go.activeInHierarchy)
                continue;
            if (go is T)
                result.Add(go as T);
            foreach (Component c in go.components)
            {
                if (c is T && !c.destroyed)
                    result.Add(c as T);
            }
        }
        return result.ToArray();
    }

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = ReferenceEquals(a, null);
        bool bNull = ReferenceEquals(b, null);
        if (aNull && bNull)
            return true;
        if (bNull)
            return a.destroyed;
        if (aNull)
            return b.destroyed;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b)
    {
        return !(a == b);
    }

    public static implicit operator bool(Object obj)
    {
        return !ReferenceEquals(obj, null) && !obj.destroyed;
    }

    public override bool Equals(object other)
    {
        Object o = other as Object;
        if (o == null && other != null)
            return false;
        return this == o;
    }

    public override int GetHashCode()
    {
        return instanceId;
    }

    public override string ToString()
    {
        return name + " (" + GetType().FullName + ")";
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool activeSelfFlag = true;
    internal bool asset;
    private Transform tr;
    private string tagName = "Untagged";

    /// <summary>
    /// A plain field that takes any int here, while Unity's layer property accepts only 0 to 31.
    /// </summary>
    public int layer;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name)
    {
        Init(name, false);
    }

    public GameObject(string name, params Type[] components)
    {
        Init(name, Array.IndexOf(components, typeof(RectTransform)) >= 0);
        foreach (Type type in components)
        {
            if (!typeof(Transform).IsAssignableFrom(type))
                AddComponent(type);
        }
    }

    private void Init(string name, bool rect)
    {
        this.name = name;
        tr = rect ? new RectTransform() : new Transform();
        Engine.Attach(this, tr);
        Engine.objects.Add(this);
    }

    public Transform transform { get { return tr; } }

    public GameObject gameObject { get { return this; } }

    public string tag
    {
        get { return tagName; }
        // Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        // the tag manager.
        set { tagName = value; }
    }

    /// <summary>
    /// Plain string comparison, so an undefined tag just gives false here, while Unity reports an
    /// error for it.
    /// </summary>
    public bool CompareTag(string tag)
    {
        return tagName == tag;
    }

    public bool activeSelf { get { return activeSelfFlag; } }

    public bool activeInHierarchy
    {
        get { return activeSelfFlag && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); }
    }

    [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
    public bool active
    {
        get { return activeInHierarchy; }
        set { SetActive(value); }
    }

    public void SetActive(bool value)
    {
        if (activeSelfFlag == value)
            return;
        bool before = activeInHierarchy;
        activeSelfFlag = value;
        Engine.ActiveChanged(this, before);
    }

    public T AddComponent<T>() where T : Component
    {
        return (T)AddComponent(typeof(T));
    }

    public Component AddComponent(Type componentType)
    {
        return Engine.AddComponent(this, componentType);
    }

    public T GetComponent<T>()
    {
        return (T)(object)GetComponent(typeof(T));
    }

    public Component GetComponent(Type type)
    {
        foreach (Component c in components)
        {
            if (!c.destroyed && type.IsInstanceOfType(c))
                return c;
        }
        return null;
    }

    public T[] GetComponents<T>()
    {
        List<T> result = new List<T>();
        foreach (Component c in components)
        {
            if (!c.destroyed && c is T)
                result.Add((T)(object)c);
        }
        return result.ToArray();
    }

    public T GetComponentInChildren<T>()
    {
        return GetComponentInChildren<T>(false);
    }

    public T GetComponentInChildren<T>(bool includeInactive)
    {
        List<T> result = new List<T>();
        Collect(this, includeInactive, result, true);
        return result.Count > 0 ? result[0] : default(T);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        List<T> result = new List<T>();
        Collect(this, includeInactive, result, false);
        return result.ToArray();
    }

    private static void Collect<T>(GameObject go, bool includeInactive, List<T> result, bool firstOnly)
    {
        if (includeInactive || go.activeInHierarchy)
        {
            foreach (Component c in go.components)
            {
                if (!c.destroyed && c is T)
                {
                    result.Add((T)(object)c);
                    if (firstOnly)
                        return;
                }
            }
        }
        for (int i = 0; i < go.tr.childCount; i++)
        {
            Collect(go.tr.GetChild(i).gameObject, includeInactive, result, firstOnly);
            if (firstOnly && result.Count > 0)
                return;
        }
    }

    public T GetComponentInParent<T>()
    {
        for (Transform t = tr; t != null; t = t.parent)
        {
            if (!t.gameObject.activeInHierarchy)
                continue;
            foreach (Component c in t.gameObject.components)
            {
                if (!c.destroyed && c is T)
                    return (T)(object)c;
            }
        }
        return default(T);
    }
}

public class Component : Object
{
    internal GameObject go;

    public GameObject gameObject { get { return go; } }
    public Transform transform { get { return go.transform; } }

    public string tag
    {
        get { return go.tag; }
        set { go.tag = value; }
    }

    public bool CompareTag(string tag) { return go.CompareTag(tag); }
    public T GetComponent<T>() { return go.GetComponent<T>(); }
    public Component GetComponent(Type type) { return go.GetComponent(type); }
    public T[] GetComponents<T>() { return go.GetComponents<T>(); }
    public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
}

public class Behaviour : Component
{
    internal bool enabledFlag = true;

    public bool enabled
    {
        get { return enabledFlag; }
        set { Engine.SetEnabled(this, value); }
    }

    public bool isActiveAndEnabled { get { return enabledFlag && go.activeInHierarchy; } }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken;
    internal bool started;
    internal bool enableSent;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        return Engine.StartCoroutine(this, routine);
    }

    public void StopCoroutine(IEnumerator routine)
    {
        Engine.StopCoroutines(this, co => co.routine == routine);
    }

    public void StopCoroutine(Coroutine routine)
    {
        Engine.StopCoroutines(this, co => co == routine);
    }

    public void StopAllCoroutines()
    {
        Engine.StopCoroutines(this, co => true);
    }

    public void Invoke(string methodName, float time)
    {
        Engine.AddInvoke(this, methodName, time, -1f);
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
        Engine.AddInvoke(this, methodName, time, repeatRate);
    }

    public void CancelInvoke()
    {
        Engine.invokes.RemoveAll(i => i.target == this);
    }

    public void CancelInvoke(string methodName)
    {
        Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
    }

    public bool IsInvoking()
    {
        return Engine.invokes.Exists(i => i.target == this);
    }

    public bool IsInvoking(string methodName)
    {
        return Engine.invokes.Exists(i => i.target == this && i.method == methodName);
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute
{
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class HeaderAttribute : Attribute
{
    public readonly string header;

    public HeaderAttribute(string header)
    {
        this.header = header;
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0;
    public Type m_Type1;

    public RequireComponent(Type requiredComponent)
    {
        m_Type0 = requiredComponent;
    }

    public RequireComponent(Type requiredComponent, Type requiredComponent2)
    {
        m_Type0 = requiredComponent;
        m_Type1 = requiredComponent2;
    }
}

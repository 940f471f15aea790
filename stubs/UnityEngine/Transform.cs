// Stand-in for the Unity engine: Transform and RectTransform, with real position / rotation / scale maths
// through the hierarchy (world = parent.position + parent.rotation * Scale(parent.lossyScale, local)).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space
{
    World = 0,
    Self = 1
}

public class Transform : Component, IEnumerable
{
    internal Vector3 lp = Vector3.zero;
    internal Quaternion lr = Quaternion.identity;
    internal Vector3 ls = Vector3.one;
    internal Transform parentT;
    internal readonly List<Transform> children = new List<Transform>();

    internal Transform()
    {
    }

    public Vector3 localPosition
    {
        get { return lp; }
        set { lp = value; }
    }

    public Quaternion localRotation
    {
        get { return lr; }
        set { lr = value.Normalized(); }
    }

    public Vector3 localScale
    {
        get { return ls; }
        set { ls = value; }
    }

    public Vector3 position
    {
        get { return parentT == null ? lp : parentT.TransformPoint(lp); }
        set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
        get { return parentT == null ? lr : parentT.rotation * lr; }
        set { lr = (parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value).Normalized(); }
    }

    /// <summary>
    /// lossyScale here multiplies the parent scales component by component and ignores the parent's
    /// rotation, whereas Unity takes it from the world matrix, so the two differ under a rotated
    /// parent with non-uniform scale.
    /// </summary>
    public Vector3 lossyScale
    {
        get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); }
    }

    public Vector3 eulerAngles
    {
        get { return rotation.eulerAngles; }
        set { rotation = Quaternion.Euler(value); }
    }

    public Vector3 localEulerAngles
    {
        get { return lr.eulerAngles; }
        set { lr = Quaternion.Euler(value); }
    }

    public Vector3 forward { get { return rotation * Vector3.forward; } }
    public Vector3 up { get { return rotation * Vector3.up; } }
    public Vector3 right { get { return rotation * Vector3.right; } }

    public Vector3 TransformPoint(Vector3 point)
    {
        return position + rotation * Vector3.Scale(lossyScale, point);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 local = Quaternion.Inverse(rotation) * (point - position);
        Vector3 s = lossyScale;
        return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
    }

    private static float Div(float a, float b)
    {
        return b == 0 ? 0 : a / b;
    }

    public void Rotate(Vector3 eulers)
    {
        Rotate(eulers, Space.Self);
    }

    public void Rotate(Vector3 eulers, Space relativeTo)
    {
        if (relativeTo == Space.Self)
            localRotation = lr * Quaternion.Euler(eulers);
        else
            rotation = Quaternion.Euler(eulers) * rotation;
    }

    public Transform parent
    {
        get { return parentT; }
        set { SetParent(value, true); }
    }

    public void SetParent(Transform p)
    {
        SetParent(p, true);
    }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == parentT)
            return;
        Vector3 pos = position;
        Quaternion rot = rotation;
        Vector3 scale = lossyScale;
        bool before = gameObject.activeInHierarchy;
        if (parentT != null)
            parentT.children.Remove(this);
        parentT = p;
        if (p != null)
            p.children.Add(this);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            ls = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        Engine.ActiveChanged(gameObject, before);
    }

    public int childCount { get { return children.Count; } }

    public Transform GetChild(int index)
    {
        return children[index];
    }

    /// <summary>
    /// Only direct children are matched, by exact name, unlike Unity, whose Find also follows
    /// slash-separated paths.
    /// </summary>
    public Transform Find(string n)
    {
        foreach (Transform child in children)
        {
            if (child.name == n)
                return child;
        }
        return null;
    }

    /// <summary>
    /// A root transform reports index 0 here, and SetSiblingIndex leaves it alone, while Unity
    /// orders roots among the scene's root objects.
    /// </summary>
    public int GetSiblingIndex()
    {
        return parentT == null ? 0 : parentT.children.IndexOf(this);
    }

    public void SetSiblingIndex(int index)
    {
        if (parentT == null)
            return;
        parentT.children.Remove(this);
        parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
    }

    public void SetAsLastSibling()
    {
        SetSiblingIndex(int.MaxValue);
    }

    public void SetAsFirstSibling()
    {
        SetSiblingIndex(0);
    }

    public IEnumerator GetEnumerator()
    {
        return children.ToArray().GetEnumerator();
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta;

    internal RectTransform()
    {
    }

    /// <summary>
    /// anchoredPosition is just the local x and y in this stub, and it ignores the anchors and
    /// pivot that Unity uses.
    /// </summary>
    public Vector2 anchoredPosition
    {
        get { return new Vector2(lp.x, lp.y); }
        set { lp = new Vector3(value.x, value.y, lp.z); }
    }
}

// Stand-in for UnityEngine.Transform (Unity): parent/children hierarchy with local and world position, rotation, scale. Written from the project's callers.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public enum Space
{
    World,
    Self
}

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform parentField;
    Vector3 localPos;
    Quaternion localRot = Quaternion.identity;
    Vector3 localScl = Vector3.one;

    public Transform parent
    {
        get => parentField;
        set => SetParent(value);
    }

    public Transform root => parentField == null ? this : parentField.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public Vector3 localPosition
    {
        get => localPos;
        set => localPos = value;
    }

    public Quaternion localRotation
    {
        get => localRot;
        set => localRot = value;
    }

    public Vector3 localScale
    {
        get => localScl;
        set => localScl = value;
    }

    public Vector3 position
    {
        get => parentField == null ? localPos : parentField.TransformPoint(localPos);
        set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parentField == null ? localRot : parentField.rotation * localRot;
        set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
    }

    /// <summary>
    /// This stub multiplies the scales axis by axis and ignores any rotation between levels. Unity
    /// derives lossyScale from the world matrix, so the two give different values under a rotated
    /// parent with non-uniform scale.
    /// </summary>
    public Vector3 lossyScale => parentField == null ? localScl : Vector3.Scale(parentField.lossyScale, localScl);

    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 inParent = localPos + localRot * Vector3.Scale(localScl, p);
        return parentField == null ? inParent : parentField.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 inParent = parentField == null ? p : parentField.InverseTransformPoint(p);
        Vector3 v = Quaternion.Inverse(localRot) * (inParent - localPos);
        return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
    }

    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
        position += relativeTo == Space.Self ? rotation * translation : translation;

    public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        Quaternion q = Quaternion.Euler(eulers);
        if (relativeTo == Space.Self)
        {
            localRotation = localRot * q;
        }
        else
        {
            rotation = q * rotation;
        }
    }

    public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

    internal void SetLocalRaw(Vector3 p, Quaternion r, Vector3 s)
    {
        localPos = p;
        localRot = r;
        localScl = s;
    }

    // Links a child without the scene bookkeeping (clones under construction).
    internal void AttachChildRaw(Transform parent)
    {
        parentField = parent;
        parent.children.Add(this);
    }

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        if (p == parentField && p != null)
        {
            return;
        }
        for (Transform t = p; t != null; t = t.parentField)
        {
            if (t == this)
            {
                Debug.LogError("SetParent: cannot parent a transform under itself");
                return;
            }
        }
        Vector3 wp = position;
        Quaternion wr = rotation;
        Vector3 ws = lossyScale;
        SceneData oldScene = root.gameObject.sceneData;
        if (parentField != null)
        {
            parentField.children.Remove(this);
        }
        else
        {
            SceneManager.RemoveRoot(gameObject);
        }
        parentField = p;
        if (p == null)
        {
            SceneManager.AddRoot(gameObject, oldScene ?? SceneManager.CreationScene);
        }
        else
        {
            p.children.Add(this);
        }
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
        }
        gameObject.RefreshTree();
    }

    public Transform Find(string n)
    {
        Transform current = this;
        foreach (string part in n.Split('/'))
        {
            Transform next = null;
            foreach (Transform c in current.children)
            {
                if (c.name == part)
                {
                    next = c;
                    break;
                }
            }
            if (next == null)
            {
                return null;
            }
            current = next;
        }
        return current;
    }
}

// Stand-in for Unity's Transform and RectTransform: the parent/child tree and local and world position and
// rotation (world values ignore scale). A RectTransform's rect is centred on its pivot and sized by sizeDelta.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform par;
    internal List<Transform> kids = new();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

    /// <summary>
    /// Matches only a direct child's name; Unity's Find also takes a path such as a/b.
    /// </summary>
    public Transform Find(string n) => kids.Find(k => k.name == n);

    public Vector3 position
    {
        get => par == null ? localPosition : par.position + par.rotation * localPosition;
        set => localPosition = par == null ? value : par.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => par == null ? localRotation : par.rotation * localRotation;
        set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value;
    }

    public Vector3 localEulerAngles
    {
        get => localRotation.eulerAngles;
        set => localRotation = Quaternion.Euler(value);
    }

    public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        var pos = position;
        var rot = rotation;
        bool was = gameObject.activeInHierarchy;
        par?.kids.Remove(this);
        par = p;
        p?.kids.Add(this);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
        }
        if (was != gameObject.activeInHierarchy)
        {
            gameObject.Propagate(!was);
        }
    }

    internal override void Fresh()
    {
        kids = new();
    }
}

public class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; }
    /// <summary>
    /// Only height is set; Unity's rect also has the width and a pivot-based position.
    /// </summary>
    public Rect rect => new Rect { height = sizeDelta.y };
}

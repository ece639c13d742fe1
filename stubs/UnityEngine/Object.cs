// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour with coroutines,
// and PlayerLoop, the host's frame driver. Magic methods (Awake, OnEnable, Start, Update, OnDisable, OnDestroy)
// are found by reflection, private too; an exception in one is logged, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#pragma warning disable CS0660, CS0661

namespace UnityEngine;

public class Object
{
    internal const BindingFlags BF = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<(Type, string), MethodInfo> magic = new();
    internal bool dead;

    public virtual string name { get; set; }

    static bool Alive(Object o) => (object)o != null && !o.dead;
    public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);

    internal static void Invoke(object target, MethodInfo m, object[] args)
    {
        try
        {
            m?.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogError(e.InnerException);
        }
    }

    internal void Magic(string method)
    {
        var t = GetType();
        if (!magic.TryGetValue((t, method), out var m))
        {
            for (var b = t; b != null && m == null; b = b.BaseType)
            {
                m = b.GetMethod(method, BF, Type.EmptyTypes);
            }
            magic[(t, method)] = m;
        }
        Invoke(this, m, null);
    }

    public static void Destroy(Object obj) => PlayerLoop.doomed.Add(obj);

    // Copies the GameObject (or the component's one) with children and components; fields pointing into the
    // copied hierarchy are pointed at the copies, and events start with no listeners.
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        var src = original as GameObject ?? (original as Component)?.gameObject;
        var map = new Dictionary<Object, Object>();
        var g = Copy(src, map);
        foreach (var c in map.Values.OfType<Component>())
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BF))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && map.ContainsKey(o) || v is Events.UnityEventBase)
                    {
                        f.SetValue(c, v is Object ? map[(Object)v] : Activator.CreateInstance(v.GetType()));
                    }
                }
            }
        }
        g.name = src.name + "(Clone)";
        var tr = g.transform;
        tr.par = parent;
        parent?.kids.Add(tr);
        if (worldPositionStays)
        {
            tr.position = src.transform.position;
            tr.rotation = src.transform.rotation;
        }
        if (g.activeInHierarchy)
        {
            g.Propagate(true);
        }
        return (T)map[original];
    }

    static GameObject Copy(GameObject src, Dictionary<Object, Object> map)
    {
        // MemberwiseClone copies every field, private and non-serialized ones included, and lists
        // or other references in them are shared with the original; Unity's Instantiate copies
        // only serialized fields, each as its own copy.
        var g = (GameObject)src.MemberwiseClone();
        map[src] = g;
        g.comps = src.comps.Select(c => (Component)(map[c] = (Component)c.MemberwiseClone())).ToList();
        g.comps.ForEach(c => c.Fresh());
        PlayerLoop.objs.Add(g);
        foreach (var t in src.transform.kids)
        {
            g.transform.kids.Add(Copy(t.gameObject, map).transform);
        }
        return g;
    }
}

public class GameObject : Object
{
    internal List<Component> comps = new();

    public GameObject(string name = "New Game Object", params Type[] components)
    {
        this.name = name;
        comps.Add(new Transform { gameObj = this });
        PlayerLoop.objs.Add(this);
        Array.ForEach(components, t => AddComponent(t));
    }

    public Transform transform => (Transform)comps[0];
    public GameObject gameObject => this;
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.par?.gameObject.activeInHierarchy ?? true);

    public void SetActive(bool value)
    {
        bool was = activeInHierarchy;
        activeSelf = value;
        if (was != activeInHierarchy)
        {
            Propagate(!was);
        }
    }

    // Awake/OnEnable (or OnDisable) on the behaviours of this object and its active children.
    internal void Propagate(bool on)
    {
        foreach (var b in comps.OfType<Behaviour>().ToArray())
        {
            b.Activate(on);
        }
        foreach (var k in transform.kids.ToArray())
        {
            if (k.gameObject.activeSelf)
            {
                k.gameObject.Propagate(on);
            }
        }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var o = transform;
        if (type == typeof(RectTransform) && !(o is RectTransform))
        {
            // Swaps the Transform for a RectTransform in the same place of the tree.
            var r = new RectTransform { gameObj = this, par = o.par, kids = o.kids, localPosition = o.localPosition, localRotation = o.localRotation, localScale = o.localScale };
            r.kids.ForEach(k => k.par = r);
            if (r.par != null)
            {
                r.par.kids[r.par.kids.IndexOf(o)] = r;
            }
            comps[0] = r;
            o.dead = true;
        }
        if (typeof(Transform).IsAssignableFrom(type))
        {
            return transform;
        }
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObj = this;
        comps.Add(c);
        c.Fresh();
        if (c is Behaviour b && activeInHierarchy)
        {
            b.Activate(true);
        }
        return c;
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    // Depth first, this object first; inactive objects are skipped unless includeInactive.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        return includeInactive || activeInHierarchy
            ? comps.OfType<T>().Concat(transform.kids.SelectMany(k => k.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray()
            : new T[0];
    }

    // Calls the method of that name, taking nothing or one argument that fits value, on every component.
    public void SendMessage(string methodName, object value = null)
    {
        // If no component has a matching method, nothing happens here; Unity's SendMessage, with
        // its default RequireReceiver option, logs an error instead.
        foreach (var c in comps.ToArray())
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BF).FirstOrDefault(x => x.Name == methodName && x.GetParameters() is var p
                    && (p.Length == 0 || p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value))));
                if (m != null)
                {
                    Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
                    break;
                }
            }
        }
    }

    internal void Kill()
    {
        if (activeInHierarchy)
        {
            Propagate(false);
        }
        Gone();
        transform.par?.kids.Remove(transform);
    }

    void Gone()
    {
        comps.ToList().ForEach(c => c.EngineGone());
        transform.kids.ForEach(k => k.gameObject.Gone());
        dead = true;
        PlayerLoop.objs.Remove(this);
    }
}

public class Component : Object
{
    internal GameObject gameObj;

    public GameObject gameObject => gameObj;
    public Transform transform => gameObj.transform;
    public override string name { get => gameObj.name; set => gameObj.name = value; }
    public T GetComponent<T>() => gameObj.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObj.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObj.GetComponentsInChildren<T>(includeInactive);

    internal virtual void Fresh()
    {
    }

    internal virtual void EngineGone()
    {
        dead = true;
    }
}

public class Behaviour : Component
{
    internal bool awoken, started;
    bool on = true;

    public bool enabled
    {
        get => on;
        set
        {
            bool change = on != value;
            on = value;
            if (change && awoken && gameObject.activeInHierarchy)
            {
                Magic(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public bool isActiveAndEnabled => on && gameObject.activeInHierarchy;

    internal override void Fresh()
    {
        awoken = started = false;
        PlayerLoop.all.Add(this);
    }

    // Awake the first time, then OnEnable (or, going inactive, OnDisable and the coroutines stop).
    internal void Activate(bool wake)
    {
        if (wake && !awoken)
        {
            awoken = true;
            Magic("Awake");
        }
        if (awoken && on && !dead)
        {
            Magic(wake ? "OnEnable" : "OnDisable");
        }
        if (!wake)
        {
            (this as MonoBehaviour)?.StopAllCoroutines();
        }
    }

    internal override void EngineGone()
    {
        if (awoken)
        {
            Magic("OnDestroy");
        }
        (this as MonoBehaviour)?.StopAllCoroutines();
        PlayerLoop.all.Remove(this);
        base.EngineGone();
    }
}

public class MonoBehaviour : Behaviour
{
    // Runs the first part at once, up to the first yield, then a step in each frame.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine not started: " + name + " is inactive");
            return null;
        }
        var c = new Coroutine { owner = this };
        c.stack.Push(routine);
        PlayerLoop.cos.Add(c);
        c.Step();
        return c;
    }

    public void StopAllCoroutines() => PlayerLoop.cos.ForEach(c => c.done |= ReferenceEquals(c.owner, this));
}

public abstract class CustomYieldInstruction
{
    public abstract bool keepWaiting { get; }
}

// A running coroutine: a stack of nested enumerators, and what the top one waits for (null: the next frame).
public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal Stack<IEnumerator> stack = new();
    internal object wait;
    internal bool done;

    internal void Step()
    {
        if (wait is Coroutine c && !c.done || wait is CustomYieldInstruction y && y.keepWaiting || wait is AsyncOperation a && !a.isDone)
        {
            return;
        }
        try
        {
            for (wait = null; !done && stack.Count > 0;)
            {
                var e = stack.Peek();
                if (!e.MoveNext())
                {
                    stack.Pop();
                }
                else if (e.Current is IEnumerator n)
                {
                    stack.Push(n);
                }
                else
                {
                    wait = e.Current;
                    return;
                }
            }
        }
        catch (Exception x)
        {
            Debug.LogError(x);
        }
        done = true;
    }
}

// The host's frame driver, Unity's own part (not Unity API).
public static class PlayerLoop
{
    internal static List<GameObject> objs = new();
    internal static List<Behaviour> all = new();
    internal static List<Coroutine> cos = new();
    internal static List<Object> doomed = new();

    // One frame: Start before a behaviour's first Update, Update on active and enabled behaviours in creation
    // order, coroutines, then what was destroyed. What is added during the frame begins in the next one.
    public static void RunFrame(float deltaTime = 1f / 30f)
    {
        Time.deltaTime = deltaTime;
        var bs = all.ToArray();
        var cs = cos.ToArray();
        foreach (var b in bs)
        {
            if (!b.started && !b.dead && b.isActiveAndEnabled)
            {
                b.started = true;
                // A Start declared as IEnumerator only creates its enumerator here, so its body
                // never runs; Unity runs such a Start as a coroutine.
                b.Magic("Start");
            }
        }
        // Only Start and Update are called each frame here; Unity also calls FixedUpdate and
        // LateUpdate, which behaviours never receive from this loop.
        foreach (var b in bs)
        {
            if (b.started && !b.dead && b.isActiveAndEnabled)
            {
                b.Magic("Update");
            }
        }
        foreach (var c in cs)
        {
            if (c.owner && c.owner.gameObject.activeInHierarchy)
            {
                c.Step();
            }
        }
        cos.RemoveAll(c => c.done || !c.owner);
        while (doomed.Count > 0)
        {
            var d = doomed.ToArray();
            doomed.Clear();
            Array.ForEach(d, Kill);
        }
    }

    // Destroys every object at once and resets Time (between tests).
    public static void Clear()
    {
        objs.Where(g => g.transform.par == null).ToList().ForEach(Kill);
        objs.Clear();
        all.Clear();
        cos.Clear();
        doomed.Clear();
        Time.deltaTime = 0;
    }

    internal static void Kill(Object o)
    {
        if (!o || o is Transform)
        {
            // Destroying a Transform is silently ignored here; Unity logs an error saying the
            // Transform cannot be destroyed and that Destroy should be called on the GameObject.
            return;
        }
        if (o is GameObject g)
        {
            g.Kill();
        }
        else if (o is Component c)
        {
            if (c.gameObject.activeInHierarchy)
            {
                (c as Behaviour)?.Activate(false);
            }
            c.EngineGone();
            c.gameObject.comps.Remove(c);
        }
        else
        {
            o.dead = true;
        }
    }
}

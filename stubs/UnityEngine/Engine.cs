// Stand-in for the Unity engine: the player loop. `Engine` is the HOST's part, not Unity API: the host loads
// objects, marks prefabs as assets, runs frames, reports triggers and pauses. Internally it does what the engine
// does for scripts: messages by name (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...),
// deferred Destroy, Instantiate, coroutines and Invoke, all run on a single-threaded TaskScheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine;

/// <summary>
/// The host's part (not Unity API): BeginLoad/EndLoad around building a scene, MakeAsset for prefabs, Frame to run
/// one frame, Trigger and Pause for what physics and the OS would report, Reset for a fresh scene, Exceptions.
/// </summary>
public static class Engine
{
    /// <summary>Exceptions that scripts threw in messages, invokes, coroutines and task continuations.</summary>
    public static readonly List<Exception> Exceptions = new List<Exception>();

    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Invocation> invokes = new List<Invocation>();
    private static readonly List<Object> pendingDestroy = new List<Object>();
    private static readonly List<KeyValuePair<Object, double>> timedDestroy = new List<KeyValuePair<Object, double>>();
    private static readonly List<MonoBehaviour> loaded = new List<MonoBehaviour>();
    private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
    private static readonly Dictionary<MethodInfo, int> parameterCounts = new Dictionary<MethodInfo, int>();
    private static readonly EngineScheduler scheduler = new EngineScheduler();
    private static readonly object bodyMarker = new object();
    private static bool loading;
    private static int cloning;
    private static bool inFrame;
    private static bool pastEndOfFrame;

    // ---- Host API ----

    public static void BeginLoad()
    {
        loading = true;
    }

    public static void EndLoad()
    {
        Run(() =>
        {
            loading = false;
            MonoBehaviour[] list = loaded.ToArray();
            loaded.Clear();
            foreach (MonoBehaviour mb in list)
                Wake(mb);
        });
    }

    public static void MakeAsset(GameObject root)
    {
        foreach (GameObject go in Subtree(root))
        {
            go.asset = true;
            objects.Remove(go);
        }
        foreach (MonoBehaviour mb in BehavioursIn(root))
            Unregister(mb);
    }

    public static void Frame(float dt)
    {
        Run(() => FrameBody(dt));
    }

    public static void Trigger(GameObject target, Collider other)
    {
        Run(() =>
        {
            if (target == null || !target.activeInHierarchy || target.asset)
                return;
            foreach (Component c in target.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && target.activeInHierarchy)
                    Send(mb, "OnTriggerEnter", new object[] { other });
            }
        });
    }

    public static void Pause(bool paused)
    {
        Run(() =>
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.go.activeInHierarchy)
                    Send(mb, "OnApplicationPause", new object[] { paused });
            }
        });
    }

    public static void Reset()
    {
        Exceptions.Clear();
        Run(() =>
        {
            loading = false;
            inFrame = false;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                    DestroyNow(go);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            timedDestroy.Clear();
            loaded.Clear();
        });
        scheduler.Clear();
        Time.Reset();
        Input.ClearTouches();
    }

    // ---- Frame ----

    private static void FrameBody(float dt)
    {
        // Each frame here sends only Start, Update and LateUpdate, with no FixedUpdate, physics
        // step or rendering callbacks such as OnGUI, all of which Unity's player loop also runs.
        inFrame = true;
        pastEndOfFrame = false;
        Time.Advance(dt);
        RunPending();

        foreach (MonoBehaviour mb in behaviours.ToArray())
        {
            if (!mb.started && CanRun(mb))
            {
                mb.started = true;
                Send(mb, "Start");
            }
        }
        foreach (MonoBehaviour mb in behaviours.ToArray())
        {
            if (mb.started && CanRun(mb))
                Send(mb, "Update");
        }
        RunInvokes();
        foreach (Coroutine co in coroutines.ToArray())
        {
            if (!co.finished && co.Ready())
                Step(co);
        }
        foreach (MonoBehaviour mb in behaviours.ToArray())
        {
            if (mb.started && CanRun(mb))
                Send(mb, "LateUpdate");
        }
        pastEndOfFrame = true;
        foreach (Coroutine co in coroutines.ToArray())
        {
            if (!co.finished && co.wait == Coroutine.Wait.EndOfFrame && co.eofFrame <= Time.frameCount)
                Step(co);
        }
        ProcessDestroys();
        inFrame = false;
        RunPending();
    }

    private static bool CanRun(MonoBehaviour mb)
    {
        return mb.awoken && !mb.destroyed && mb.enabledFlag && mb.go.activeInHierarchy && !mb.go.asset;
    }

    // ---- Messages ----

    internal static MethodInfo FindMethod(Type type, string name)
    {
        (Type, string) key = (type, name);
        MethodInfo found;
        if (methodCache.TryGetValue(key, out found))
            return found;
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == name)
                {
                    found = m;
                    break;
                }
            }
            if (found != null)
                break;
        }
        methodCache[key] = found;
        if (found != null)
            parameterCounts[found] = found.GetParameters().Length;
        return found;
    }

    // Calls a message by name if the script declares it; script exceptions are logged.
    internal static void Send(MonoBehaviour mb, string message, object[] args = null)
    {
        MethodInfo m = FindMethod(mb.GetType(), message);
        if (m == null)
            return;
        int count = parameterCounts[m];
        if (count != 0 && (args == null || count != args.Length))
            return;
        object result;
        try
        {
            result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, count == 0 ? null : args, null);
        }
        catch (Exception e)
        {
            Report(e);
            return;
        }
        IEnumerator routine = result as IEnumerator;
        if (routine != null)
            StartCoroutine(mb, routine);
    }

    internal static void Report(Exception e)
    {
        Exceptions.Add(e);
        Debug.LogException(e);
    }

    // ---- Lifecycle ----

    internal static void Attach(GameObject go, Component c)
    {
        c.go = go;
        go.components.Add(c);
        MonoBehaviour mb = c as MonoBehaviour;
        if (mb != null && !go.asset)
            behaviours.Add(mb);
    }

    internal static Component AddComponent(GameObject go, Type type)
    {
        // Only the first two types of each RequireComponent are added here; Unity's attribute can
        // name a third, which this stub never adds.
        foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            foreach (Type t in new Type[] { req.m_Type0, req.m_Type1 })
            {
                if (t != null && go.GetComponent(t) == null && !typeof(Transform).IsAssignableFrom(t))
                    AddComponent(go, t);
            }
        }
        Component c = (Component)Activator.CreateInstance(type, true);
        Attach(go, c);
        MonoBehaviour mb = c as MonoBehaviour;
        if (mb != null && !go.asset && cloning == 0)
        {
            if (loading)
                loaded.Add(mb);
            else
                Wake(mb);
        }
        return c;
    }

    // Awake (once) then OnEnable, if the component's object is active in the scene.
    private static void Wake(MonoBehaviour mb)
    {
        if (mb.destroyed || mb.go.asset || !mb.go.activeInHierarchy)
            return;
        if (!mb.awoken)
        {
            mb.awoken = true;
            Send(mb, "Awake");
        }
        if (mb.enabledFlag && !mb.enableSent && !mb.destroyed && mb.go.activeInHierarchy)
        {
            mb.enableSent = true;
            Send(mb, "OnEnable");
        }
    }

    private static void Sleep(MonoBehaviour mb)
    {
        StopCoroutines(mb, co => true);
        if (mb.enableSent)
        {
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }
    }

    internal static void SetEnabled(Behaviour b, bool value)
    {
        if (b.enabledFlag == value)
            return;
        b.enabledFlag = value;
        MonoBehaviour mb = b as MonoBehaviour;
        if (mb == null || loading || cloning > 0 || !mb.awoken || mb.destroyed || mb.go.asset || !mb.go.activeInHierarchy)
            return;
        if (value && !mb.enableSent)
        {
            mb.enableSent = true;
            Send(mb, "OnEnable");
        }
        else if (!value && mb.enableSent)
        {
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }
    }

    // Called after activeSelf or the parent of go changed; sends the messages if activeInHierarchy changed.
    internal static void ActiveChanged(GameObject go, bool before)
    {
        bool now = go.activeInHierarchy;
        if (now == before || go.asset || cloning > 0 || (now && loading))
            return;
        foreach (MonoBehaviour mb in BehavioursIn(go))
        {
            if (mb.go.activeInHierarchy != now)
                continue;
            if (now)
                Wake(mb);
            else
                Sleep(mb);
        }
    }

    private static List<GameObject> Subtree(GameObject root)
    {
        List<GameObject> list = new List<GameObject>();
        AddSubtree(root.transform, list);
        return list;
    }

    private static void AddSubtree(Transform t, List<GameObject> list)
    {
        list.Add(t.gameObject);
        foreach (Transform child in t.children)
            AddSubtree(child, list);
    }

    // The scripts on an object and all its children, in order, as they are now.
    private static List<MonoBehaviour> BehavioursIn(GameObject root)
    {
        List<MonoBehaviour> list = new List<MonoBehaviour>();
        foreach (GameObject o in Subtree(root))
        {
            foreach (Component c in o.components)
            {
                if (c is MonoBehaviour)
                    list.Add((MonoBehaviour)c);
            }
        }
        return list;
    }

    // ---- Destroy ----

    internal static void Destroy(Object obj, float t)
    {
        if (obj == null)
            return;
        // Outside a frame, for example from OnTriggerEnter, OnApplicationPause or during EndLoad,
        // the object is destroyed at once here, whereas Unity always delays destruction until
        // after the current update loop.
        if (t > 0)
            timedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.now + t));
        else if (inFrame)
            pendingDestroy.Add(obj);
        else
            DestroyNow(obj);
    }

    private static void ProcessDestroys()
    {
        foreach (KeyValuePair<Object, double> entry in timedDestroy.ToArray())
        {
            if (entry.Value <= Time.now)
            {
                timedDestroy.Remove(entry);
                pendingDestroy.Add(entry.Key);
            }
        }
        while (pendingDestroy.Count > 0)
        {
            Object[] list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object obj in list)
                DestroyNow(obj);
        }
    }

    internal static void DestroyNow(Object obj)
    {
        if (obj == null)
            return;
        GameObject go = obj as GameObject;
        Component comp = obj as Component;
        if (go != null)
        {
            List<GameObject> tree = Subtree(go);
            if (!go.asset)
            {
                foreach (MonoBehaviour mb in BehavioursIn(go))
                    Sleep(mb);
                foreach (MonoBehaviour mb in BehavioursIn(go))
                {
                    if (mb.awoken && !mb.destroyed)
                        Send(mb, "OnDestroy");
                }
            }
            if (go.transform.parentT != null)
                go.transform.parentT.children.Remove(go.transform);
            go.transform.parentT = null;
            foreach (GameObject o in tree)
            {
                o.destroyed = true;
                objects.Remove(o);
                foreach (Component c in o.components)
                    Forget(c);
            }
        }
        else if (comp is Transform)
        {
            Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
        }
        else if (comp != null)
        {
            MonoBehaviour mb = comp as MonoBehaviour;
            if (mb != null && !mb.go.asset)
            {
                Sleep(mb);
                if (mb.awoken)
                    Send(mb, "OnDestroy");
            }
            Forget(comp);
            comp.go.components.Remove(comp);
        }
        else
        {
            // Any other Object, such as a texture or material, is only flagged as destroyed here;
            // Unity releases it.
            obj.destroyed = true;
        }
    }

    private static void Forget(Component c)
    {
        c.destroyed = true;
        if (c is MonoBehaviour)
            Unregister((MonoBehaviour)c);
    }

    // The engine no longer runs the script: no messages, coroutines or invokes.
    private static void Unregister(MonoBehaviour mb)
    {
        behaviours.Remove(mb);
        loaded.Remove(mb);
        StopCoroutines(mb, co => true);
        invokes.RemoveAll(i => i.target == mb);
    }

    // ---- Instantiate ----

    internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
    {
        if (original == null)
            throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject srcRoot = original as GameObject;
        Component srcComp = original as Component;
        // Unity's Instantiate clones any Object, such as a ScriptableObject or a material; this
        // stub throws for everything but game objects and components.
        if (srcRoot == null && srcComp == null)
            throw new NotSupportedException("Only game objects and components can be instantiated here.");
        if (srcRoot == null)
            srcRoot = srcComp.gameObject;

        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        List<Component> sources = new List<Component>();
        GameObject root;
        cloning++;
        try
        {
            root = CloneObject(srcRoot, null, map, sources);
            root.name = srcRoot.name + "(Clone)";
            foreach (Component src in sources)
                CopyFields(src, (Component)map[src], map);
            if (parent != null)
                root.transform.SetParent(parent, false);
            if (setPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
        }
        finally
        {
            cloning--;
        }

        if (cloning == 0)
        {
            if (loading)
                loaded.AddRange(BehavioursIn(root));
            else if (root.activeInHierarchy)
                ActiveChanged(root, false);
        }
        return srcComp != null ? (Object)map[srcComp] : root;
    }

    private static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> sources)
    {
        Transform st = src.transform;
        RectTransform srt = st as RectTransform;
        GameObject dst = srt != null ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
        dst.tag = src.tag;
        dst.layer = src.layer;
        dst.activeSelfFlag = src.activeSelfFlag;
        Transform dt = dst.transform;
        dt.lp = st.lp;
        dt.lr = st.lr;
        dt.ls = st.ls;
        // Of the RectTransform settings only sizeDelta is carried over, since transforms are
        // skipped when fields are copied; Unity's clone also keeps anchors, pivot and offsets.
        if (srt != null)
            ((RectTransform)dt).sizeDelta = srt.sizeDelta;
        if (parent != null)
        {
            dt.parentT = parent;
            parent.children.Add(dt);
        }
        map[src] = dst;
        map[st] = dt;
        foreach (Component c in src.components)
        {
            if (c is Transform || c.destroyed)
                continue;
            Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
            Attach(dst, copy);
            Behaviour b = c as Behaviour;
            if (b != null)
                ((Behaviour)copy).enabledFlag = b.enabledFlag;
            map[c] = copy;
            sources.Add(c);
        }
        foreach (Transform child in st.children)
            CloneObject(child.gameObject, dt, map, sources);
        return dst;
    }

    // Copies the serialized fields: public or [SerializeField] ones of scripts, all fields of engine components;
    // never [NonSerialized], readonly or delegate fields.
    private static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
    {
        for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        {
            bool engineType = t.Assembly == typeof(Engine).Assembly;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    continue;
                if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    continue;
                f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }
    }

    private static object Remap(object value, Dictionary<object, object> map)
    {
        if (value == null)
            return null;
        object mapped;
        if (value is Object)
            return map.TryGetValue(value, out mapped) ? mapped : value;
        Array array = value as Array;
        if (array != null && array.Rank == 1)
        {
            Array copy = (Array)array.Clone();
            if (!array.GetType().GetElementType().IsValueType)
            {
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(array.GetValue(i), map), i);
            }
            return copy;
        }
        Type type = value.GetType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList list = (IList)Activator.CreateInstance(type);
            foreach (object item in (IList)value)
                list.Add(Remap(item, map));
            return list;
        }
        // Any other reference, such as an instance of a plain serializable class or a dictionary,
        // is shared between original and clone here; Unity gives the clone its own copy of
        // serializable class fields and does not copy types it cannot serialize, like
        // dictionaries.
        return value;
    }

    // ---- Coroutines ----

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine == null)
            throw new NullReferenceException("routine is null");
        if (owner.destroyed || !owner.go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
            return null;
        }
        Coroutine co = new Coroutine(owner, routine);
        coroutines.Add(co);
        Step(co);
        return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
    {
        foreach (Coroutine co in coroutines.ToArray())
        {
            if (co.owner == owner && !co.finished && match(co))
                Finish(co, true);
        }
    }

    // Runs one step of a coroutine and records what it waits for.
    private static void Step(Coroutine co)
    {
        bool more;
        object current = null;
        try
        {
            more = co.routine.MoveNext();
            if (more)
                current = co.routine.Current;
        }
        catch (Exception e)
        {
            Report(e);
            Finish(co, true);
            return;
        }
        if (co.finished)
            return;
        if (!more)
        {
            Finish(co, false);
            return;
        }
        // Coroutines waiting on the same kind of yield resume in the order they yielded, as in Unity.
        coroutines.Remove(co);
        coroutines.Add(co);
        co.waitingOn = null;
        co.custom = null;
        co.minFrame = Time.frameCount + 1;
        if (current is WaitForSeconds)
        {
            co.wait = Coroutine.Wait.Seconds;
            co.resumeTime = Time.now + ((WaitForSeconds)current).seconds;
        }
        else if (current is WaitForEndOfFrame)
        {
            co.wait = Coroutine.Wait.EndOfFrame;
            co.eofFrame = inFrame && !pastEndOfFrame ? Time.frameCount : Time.frameCount + 1;
        }
        else if (current is CustomYieldInstruction)
        {
            co.wait = Coroutine.Wait.Custom;
            co.custom = (CustomYieldInstruction)current;
        }
        else if (current is Coroutine || current is IEnumerator)
        {
            Coroutine other = current as Coroutine;
            if (other == null)
                other = StartCoroutine(co.owner, (IEnumerator)current);
            co.wait = other == null || other.finished ? Coroutine.Wait.Frame : Coroutine.Wait.Coroutine;
            co.waitingOn = other;
        }
        else
        {
            // A yielded value of any other type waits one frame here, even a YieldInstruction not
            // handled above; Unity resumes WaitForFixedUpdate after the physics step and
            // AsyncOperation when the operation completes.
            co.wait = Coroutine.Wait.Frame;
        }
    }

    private static void Finish(Coroutine co, bool stopped)
    {
        co.finished = true;
        coroutines.Remove(co);
        foreach (Coroutine waiter in coroutines.ToArray())
        {
            if (waiter.finished || waiter.wait != Coroutine.Wait.Coroutine || waiter.waitingOn != co)
                continue;
            if (stopped)
            {
                // Released: resumes at the next coroutine pass.
                waiter.wait = Coroutine.Wait.Frame;
                waiter.minFrame = Time.frameCount;
            }
            else
            {
                Step(waiter);
            }
        }
    }

    internal static bool CustomDone(Coroutine co)
    {
        try
        {
            return !co.custom.keepWaiting;
        }
        catch (Exception e)
        {
            Report(e);
            Finish(co, true);
            return false;
        }
    }

    // ---- Invoke ----

    internal sealed class Invocation
    {
        public MonoBehaviour target;
        public string method;
        public double time;
        public float repeat;
    }

    internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
    {
        invokes.Add(new Invocation { target = target, method = method, time = Time.now + delay, repeat = repeat });
    }

    private static void RunInvokes()
    {
        foreach (Invocation inv in invokes.ToArray())
        {
            if (!invokes.Contains(inv) || inv.time > Time.now)
                continue;
            if (inv.repeat > 0)
                inv.time += inv.repeat;
            else
                invokes.Remove(inv);
            if (inv.target.destroyed)
                continue;
            MethodInfo m = FindMethod(inv.target.GetType(), inv.method);
            if (m == null || parameterCounts[m] != 0)
            {
                Debug.LogError("Trying to Invoke method: " + inv.target.GetType().Name + "." + inv.method + " couldn't be called.");
                continue;
            }
            try
            {
                m.Invoke(inv.target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }
    }

    // ---- Tasks ----

    // Runs an engine body as a task on the engine scheduler, drains queued continuations, rethrows engine bugs.
    private static void Run(Action body)
    {
        scheduler.thread = Thread.CurrentThread;
        Task task = new Task(state => body(), bodyMarker);
        task.Start(scheduler);
        while (scheduler.RunOne())
        {
        }
        if (task.IsFaulted)
            ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
    }

    /// <summary>
    /// For the stand-ins of outside services: runs the action on the engine's thread before the next
    /// frame's scripts (or at the end of the current frame), as a callback from a native plugin would.
    /// </summary>
    internal static void Later(Action action)
    {
        new Task(action).Start(scheduler);
    }

    private static void RunPending()
    {
        while (scheduler.RunOne())
        {
        }
    }

    private sealed class EngineScheduler : TaskScheduler
    {
        private readonly Queue<Task> queue = new Queue<Task>();
        internal Thread thread;

        protected override void QueueTask(Task task)
        {
            lock (queue)
                queue.Enqueue(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread == thread && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (queue)
                return queue.ToArray();
        }

        public override int MaximumConcurrencyLevel { get { return 1; } }

        internal bool RunOne()
        {
            Task task;
            lock (queue)
            {
                if (queue.Count == 0)
                    return false;
                task = queue.Dequeue();
            }
            TryExecuteTask(task);
            if (task.IsFaulted && task.AsyncState != bodyMarker)
            {
                foreach (Exception e in task.Exception.InnerExceptions)
                    Report(e);
            }
            return true;
        }

        internal void Clear()
        {
            lock (queue)
                queue.Clear();
        }
    }
}

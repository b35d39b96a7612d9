// Stand-in for Unity's player loop, Resources and Time (engine not available here): EngineLoop is the driver the start program and tests call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs MonoBehaviour callbacks (Awake, OnEnable, Start, FixedUpdate, Update, Invoke targets,
    /// OnDisable, OnDestroy) through reflection, one fixed step per Step call, and holds the
    /// Resources builders and the Time clock it advances. Exceptions from callbacks are kept in
    /// Exceptions and printed, and the loop carries on.
    /// </summary>
    public static class EngineLoop
    {
        enum Mode { Deferred, Prefab }

        sealed class Context
        {
            public Mode Mode;
            public readonly List<MonoBehaviour> Pending = new List<MonoBehaviour>();
        }

        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public double Due;
            public float Rate;
            public long Seq;
        }

        static readonly Stack<Context> s_Contexts = new Stack<Context>();
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Exception> s_Exceptions = new List<Exception>();
        static long s_InvokeSeq;
        static bool s_InStep;

        // Exceptions thrown by game callbacks; like Unity they are logged and the loop goes on.
        public static IReadOnlyList<Exception> Exceptions => s_Exceptions;

        internal static bool CreatingPrefab => s_Contexts.Count > 0 && s_Contexts.Peek().Mode == Mode.Prefab;

        // ---------------- driver API ----------------

        public static void Reset()
        {
            if (s_InStep) throw new InvalidOperationException("EngineLoop.Reset cannot run inside Step.");
            s_Contexts.Clear();
            foreach (var go in new List<GameObject>(s_GameObjects))
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyGameObject(go);
            foreach (var go in s_GameObjects) MarkDestroyed(go);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            s_Exceptions.Clear();
            Time.Reset();
            Resources.Clear();
            Random.InitState(0);
            Unity.MLAgents.Academy.Instance.Reset();
            Camera.ResetAll();
            Input.mousePosition = Vector3.zero;
        }

        // Objects created inside build get Awake (then OnEnable) only after build returns.
        public static void BuildScene(Action build)
        {
            var ctx = new Context { Mode = Mode.Deferred };
            s_Contexts.Push(ctx);
            try { build(); }
            finally { s_Contexts.Pop(); }
            Activate(ctx.Pending);
        }

        public static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("EngineLoop.Step is not reentrant.");
            s_InStep = true;
            try
            {
                Time.BeginStep();
                StartPending();
                // The Academy steps first among the fixed updates, as ML-Agents' stepper does: it
                // serves the decisions requested in the previous step's FixedUpdate.
                Guard(() => Unity.MLAgents.Academy.Instance.EnvironmentStep(), "Academy.EnvironmentStep");
                // Each Step runs FixedUpdate exactly once and then Update once, unlike Unity,
                // which runs FixedUpdate zero or more times per rendered frame depending on the
                // elapsed time.
                foreach (var mb in s_Behaviours.ToArray())
                    if (Runnable(mb)) Call(mb, "FixedUpdate");
                // As in Unity, behaviours created during FixedUpdate start before this frame's Update.
                StartPending();
                foreach (var mb in s_Behaviours.ToArray())
                    if (Runnable(mb)) Call(mb, "Update");
                RunInvokes();
                var destroys = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in destroys) DestroyNow(o);
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                Time.EndStep();
            }
            finally { s_InStep = false; }
        }

        // Start, repeated so that behaviours enabled by another Start also start this step.
        static void StartPending()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || mb.m_Pending || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    any = true;
                    Call(mb, "Start");
                }
            }
        }

        // Steps until the game clock has advanced by `seconds` (or stop() is true); returns the step count.
        public static int Run(float seconds, Func<bool> stop = null)
        {
            double elapsed = 0;
            int steps = 0;
            while (elapsed < seconds - 1e-6 && !(stop?.Invoke() ?? false))
            {
                double before = Time.timeAsDouble;
                Step();
                steps++;
                double advanced = Time.timeAsDouble - before;
                elapsed += advanced > 0 ? advanced : Time.fixedDeltaTime; // a paused clock still ends the run
            }
            return steps;
        }

        // ---------------- creation and lifecycle ----------------

        internal static void OnGameObjectCreated(GameObject go)
        {
            if (!go.m_IsPrefab) s_GameObjects.Add(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c.m_GameObject.m_IsPrefab) return;
            if (c is Camera cam) Camera.Register(cam);
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Add(mb);
            foreach (var ctx in s_Contexts)
            {
                if (ctx.Mode != Mode.Deferred) continue;
                mb.m_Pending = true;
                ctx.Pending.Add(mb);
                return;
            }
            Activate(new List<MonoBehaviour> { mb });
        }

        static void Activate(List<MonoBehaviour> list)
        {
            foreach (var mb in list) mb.m_Pending = false;
            foreach (var mb in list) TryAwake(mb);
            foreach (var mb in list) ApplyEnableState(mb);
        }

        static void TryAwake(MonoBehaviour mb)
        {
            if (mb.m_Awoken || mb.m_Pending || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            mb.m_Awoken = true;
            Call(mb, "Awake");
        }

        static void ApplyEnableState(MonoBehaviour mb)
        {
            if (!mb.m_Awoken || mb.m_Pending || mb.m_Destroyed) return;
            bool should = mb.enabled && mb.m_GameObject.activeInHierarchy;
            if (should && !mb.m_EnableApplied)
            {
                mb.m_EnableApplied = true;
                Guard(mb.EngineOnEnable, mb.GetType().Name + ".OnEnable");
                Call(mb, "OnEnable");
            }
            else if (!should && mb.m_EnableApplied)
            {
                mb.m_EnableApplied = false;
                Guard(mb.EngineOnDisable, mb.GetType().Name + ".OnDisable");
                Call(mb, "OnDisable");
            }
        }

        // Re-evaluates Awake/OnEnable/OnDisable for a hierarchy after SetActive or reparenting.
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.m_IsPrefab) return;
            var list = new List<MonoBehaviour>();
            Collect(go, list);
            foreach (var mb in list) TryAwake(mb);
            foreach (var mb in list) ApplyEnableState(mb);
        }

        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            foreach (var c in go.m_Components)
                if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
            foreach (var child in go.m_Transform.m_Children) Collect(child.m_GameObject, list);
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.m_GameObject == null || mb.m_GameObject.m_IsPrefab) return;
            TryAwake(mb);
            ApplyEnableState(mb);
        }

        static bool Runnable(MonoBehaviour mb) => mb.m_Started && !mb.m_Pending && mb.isActiveAndEnabled;

        // ---------------- Instantiate / Resources ----------------

        internal static GameObject BuildPrefab(Func<GameObject> builder)
        {
            s_Contexts.Push(new Context { Mode = Mode.Prefab });
            GameObject go;
            try { go = builder(); }
            finally { s_Contexts.Pop(); }
            if (go != null) go.m_Builder = builder;
            return go;
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.m_GameObject;
            // Only GameObjects and Components can be instantiated here, while Unity's Instantiate
            // also accepts other Object types such as ScriptableObject.
            if (src == null) throw new NotSupportedException($"Instantiate of {original.GetType().Name} is not supported by the stand-in.");
            var builder = src.m_Builder ?? throw new InvalidOperationException(
                $"Instantiate: '{src.name}' was not made by a builder registered with Resources.Register.");
            bool prefabMode = CreatingPrefab;
            var ctx = new Context { Mode = prefabMode ? Mode.Prefab : Mode.Deferred };
            s_Contexts.Push(ctx);
            GameObject go;
            // The registered builder is run again instead of copying the original, so changes made
            // to the original after it was built do not reach the clone; Unity copies the
            // original's current state.
            try { go = builder(); }
            finally { s_Contexts.Pop(); }
            go.m_Builder = builder;
            go.name = src.name + "(Clone)";
            if (parent != null) go.m_Transform.SetParent(parent, worldStays);
            if (hasPose)
            {
                go.m_Transform.position = pos;
                go.m_Transform.rotation = rot;
            }
            if (!prefabMode) Activate(ctx.Pending);
            if (original is Component) return go.GetComponent(original.GetType());
            return go;
        }

        // ---------------- Destroy ----------------

        internal static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Inside Step the object is destroyed only at the end of the step, close to Unity's
            // end-of-frame destroy; outside Step it is destroyed at once, as DestroyImmediate
            // would do.
            if (s_InStep)
            {
                if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj);
            }
            else DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: DestroyGameObject(t.m_GameObject); break;
                case Component c:
                    DestroyComponent(c);
                    c.m_GameObject.m_Components.Remove(c);
                    break;
                default: obj.m_Destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyGameObject(child.m_GameObject);
            foreach (var c in go.m_Components.ToArray()) DestroyComponent(c);
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb && !c.m_GameObject.m_IsPrefab)
            {
                if (mb.m_EnableApplied)
                {
                    mb.m_EnableApplied = false;
                    Guard(mb.EngineOnDisable, mb.GetType().Name + ".OnDisable");
                    Call(mb, "OnDisable");
                }
                if (mb.m_Awoken)
                {
                    Guard(mb.EngineOnDestroy, mb.GetType().Name + ".OnDestroy");
                    Call(mb, "OnDestroy");
                }
                s_Invokes.RemoveAll(e => ReferenceEquals(e.Target, mb));
            }
            c.m_Destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            if (go == null) return;
            foreach (var child in go.m_Transform.m_Children) MarkDestroyed(child.m_GameObject);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        internal static void MarkPrefabDestroyed(GameObject go) => MarkDestroyed(go);

        // ---------------- Invoke ----------------

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float rate)
        {
            s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Due = Time.timeAsDouble + delay, Rate = rate, Seq = ++s_InvokeSeq });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method) =>
            s_Invokes.RemoveAll(e => ReferenceEquals(e.Target, target) && (method == null || e.Method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            s_Invokes.Exists(e => ReferenceEquals(e.Target, target) && (method == null || e.Method == method));

        static void RunInvokes()
        {
            double now = Time.timeAsDouble + 1e-5;
            for (int guard = 0; guard < 100000; guard++)
            {
                InvokeEntry next = null;
                foreach (var e in s_Invokes)
                    if (e.Due <= now && (next == null || e.Due < next.Due || (e.Due == next.Due && e.Seq < next.Seq)))
                        next = e;
                if (next == null) return;
                if (next.Rate > 0) next.Due += next.Rate;
                else s_Invokes.Remove(next);
                var target = next.Target;
                if (target.m_Destroyed)
                {
                    s_Invokes.RemoveAll(e => ReferenceEquals(e.Target, target));
                    continue;
                }
                if (!target.m_GameObject.activeInHierarchy) continue;
                if (FindMethod(target.GetType(), next.Method) == null)
                {
                    Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{next.Method} couldn't be called.");
                    continue;
                }
                Call(target, next.Method);
            }
        }

        // ---------------- reflection calls ----------------

        // The most-derived parameterless method of that name declared by game code (private or public).
        static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var found)) return found;
            var stubs = typeof(EngineLoop).Assembly;
            for (var t = type; t != null && t.Assembly != stubs; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) { found = m; break; }
                }
                if (found != null) break;
            }
            s_Methods[(type, name)] = found;
            return found;
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e, mb.GetType().Name + "." + name); }
        }

        internal static void Guard(Action action, string where)
        {
            try { action(); }
            catch (Exception e) { Report(e, where); }
        }

        static void Report(Exception e, string where)
        {
            s_Exceptions.Add(e);
            // Errors go to standard output rather than to Unity's Debug log, and each one is also
            // kept in Exceptions.
            Console.Out.WriteLine($"[Error] {e.GetType().Name} in {where}: {e.Message}\n{e.StackTrace}");
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> s_Builders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_Cache = new Dictionary<string, GameObject>();

        // Driver: registers the builder that makes the prefab found at `path`.
        public static void Register(string path, Func<GameObject> builder)
        {
            s_Builders[path] = builder;
            s_Cache.Remove(path);
        }

        public static Object Load(string path)
        {
            if (s_Cache.TryGetValue(path, out var cached)) return cached;
            if (!s_Builders.TryGetValue(path, out var builder)) return null;
            var go = EngineLoop.BuildPrefab(builder);
            s_Cache[path] = go;
            return go;
        }

        public static T Load<T>(string path) where T : Object
        {
            var o = Load(path);
            if (o is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return o as T;
        }

        internal static void Clear()
        {
            foreach (var go in s_Cache.Values) EngineLoop.MarkPrefabDestroyed(go);
            s_Cache.Clear();
            s_Builders.Clear();
        }
    }

    public static class Time
    {
        static double s_Time;
        static float s_StepDelta = -1f;

        public static float time => (float)s_Time;
        public static double timeAsDouble => s_Time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// The clock moves only in EndStep, by fixedDeltaTime times timeScale, so time stays the
        /// same for the whole step and deltaTime is the same in FixedUpdate and Update; Unity
        /// advances by the measured frame time.
        /// </summary>
        public static float deltaTime => s_StepDelta >= 0 ? s_StepDelta : fixedDeltaTime * timeScale;

        internal static void BeginStep() => s_StepDelta = fixedDeltaTime * timeScale;
        internal static void EndStep()
        {
            s_Time += s_StepDelta;
            s_StepDelta = -1f;
        }
        internal static void Reset()
        {
            s_Time = 0;
            s_StepDelta = -1f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}

// Stand-in for the Unity player loop. Unity has no public form of it: the host's part calls
// EngineLoop.Frame / Run to advance time, and EngineLoop.BuildScene to set up objects the way a
// scene file would (fields set first, Awake and OnEnable after). It calls the scripts' lifecycle
// methods by reflection, runs coroutines, Invoke, end-of-frame destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component
    {
        internal bool awoken, started, enableCalled;
    }

    public static partial class EngineLoop
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<GameObject> pendingActivation = new List<GameObject>();
        static int loadingDepth;
        internal static bool inFrame;

        class InvokeEntry
        {
            public MonoBehaviour target; public string method; public float at; public float repeat;
        }

        /// <summary>Builds objects as a scene file would: Awake and OnEnable run once the build is done.</summary>
        public static void BuildScene(Action build)
        {
            loadingDepth++;
            try { build(); }
            finally
            {
                loadingDepth--;
                if (loadingDepth == 0)
                {
                    List<GameObject> pending = pendingActivation.ToList();
                    pendingActivation.Clear();
                    foreach (GameObject go in pending) if (go.activeInHierarchy) Activate(go);
                }
            }
        }

        /// <summary>Runs frames of dt seconds until the given time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            float end = Time.time + seconds - dt * 0.001f;
            while (Time.time < end) Frame(dt);
        }

        /// <summary>Runs one frame: fixed steps, Start, Update, Invoke, coroutines, LateUpdate, end of frame.</summary>
        public static void Frame(float dt = 1f / 30f)
        {
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = dt;
                // Real time here grows by dt each frame rather than by the wall clock, as Unity's
                // realtimeSinceStartup does, so WaitForSecondsRealtime waits count simulated
                // frames.
                Time.realtimeSinceStartup += dt;
                // This stub has no Time.timeScale, so outside fixed steps deltaTime always equals
                // unscaledDeltaTime; in Unity, deltaTime is the unscaled delta multiplied by
                // timeScale.
                Time.deltaTime = dt;
                Time.time += Time.deltaTime;
                StoreAnswers();
                // Unity caps a frame's delta at Time.maximumDeltaTime, which limits how many fixed
                // steps one frame runs. This loop has no such cap, so a large dt runs every fixed
                // step that fits into it.
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    CallAll("FixedUpdate");
                    PhysicsStep();
                    Time.inFixedStep = false;
                    ResumeCoroutines(Coroutine.Phase.Fixed);
                }
                foreach (Component c in LiveComponents()) if (IsRunning(c) && !c.started) CallStart(c);
                CallAll("Update");
                RunInvokes();
                ResumeCoroutines(Coroutine.Phase.Update);
                CallAll("LateUpdate");
                ResumeCoroutines(Coroutine.Phase.EndOfFrame);
                foreach (var d in destroyQueue.Where(d => d.at <= Time.time + 1e-5f).ToList())
                {
                    destroyQueue.Remove(d);
                    DestroyNow(d.obj);
                }
                InputEndFrame();
            }
            finally { inFrame = false; }
            SceneManagement.SceneManager.LoadPending();
        }

        /// <summary>Clears the whole engine state: objects, time, coroutines, registered assets.</summary>
        public static void Reset()
        {
            // Until none is left: an OnDestroy may make an object (a singleton's Instance), which must go too.
            List<GameObject> roots;
            while ((roots = GameObject.sceneObjects.Where(g => g.transform.parent == null && !g.destroyed).ToList()).Count > 0)
                foreach (GameObject go in roots) DestroyNow(go);
            GameObject.sceneObjects.Clear();
            coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); pendingActivation.Clear();
            loadingDepth = 0;
            Time.Reset();
            Resources.Clear();
            Debug.exceptions.Clear();
            SceneManagement.SceneManager.Reset();
            ResetModules();
        }

        static partial void PhysicsStep();
        static partial void StoreAnswers();
        static partial void InputEndFrame();
        static partial void ResetModules();

        static bool IsRunning(Component c)
        {
            if (c.destroyed || !c.awoken || !c.gameObject.activeInHierarchy) return false;
            return !(c is Behaviour b) || b.enabled;
        }

        static List<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (GameObject go in GameObject.sceneObjects.ToList())
                if (go.activeInHierarchy) list.AddRange(go.components);
            return list;
        }

        internal static void CallAll(string method)
        {
            foreach (Component c in LiveComponents())
            {
                if (!IsRunning(c) || FindMethod(c.GetType(), method) == null) continue;
                if (method != "FixedUpdate" && !c.started) continue;
                if (method == "FixedUpdate" && !c.started) CallStart(c);
                CallMethod(c, method, null);
            }
        }

        static void CallStart(Component c)
        {
            c.started = true;
            CallMethod(c, "Start", null);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        /// <summary>Calls a method by name as Unity does (private ones too); an exception is logged, not thrown.</summary>
        internal static bool CallMethod(Component c, string name, object arg)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1 && arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
            try
            {
                object result = m.Invoke(c, ps.Length == 0 ? null : new[] { arg });
                // Here any message whose method returns an IEnumerator is run as a coroutine,
                // Awake and Update included. Unity allows that for Start and for collision and
                // trigger messages, and logs an error for a coroutine Update.
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        // Lifecycle -----------------------------------------------------------------------

        internal static void Added(Component c)
        {
            GameObject go = c.gameObject;
            if (go.isAsset || !go.activeInHierarchy) return;
            if (loadingDepth > 0) { pendingActivation.Add(go); return; }
            Awake(c);
        }

        static void Awake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                CallMethod(c, "Awake", null);
            }
            if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && !c.enableCalled)
            {
                c.enableCalled = true;
                CallMethod(c, "OnEnable", null);
            }
        }

        internal static void Activate(GameObject go)
        {
            if (go.isAsset) return;
            if (loadingDepth > 0) { pendingActivation.Add(go); return; }
            foreach (Component c in go.components.ToList())
            {
                if (!go.activeInHierarchy) return;
                Awake(c);
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                Disable(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
            }
        }

        static void Disable(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            CallMethod(c, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy || !b.awoken) return;
            if (b.enabled) Awake(b);
            else Disable(b);
        }

        internal static void SetAsset(GameObject go, bool asset)
        {
            go.isAsset = asset;
            GameObject.sceneObjects.Remove(go);
            if (!asset) GameObject.sceneObjects.Add(go);
            foreach (Transform child in go.transform.children) SetAsset(child.gameObject, asset);
        }

        // Destroy -------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                Disable(c);
                if (c.awoken) CallMethod(c, "OnDestroy", null);
                Forget(c);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                if (c.awoken) CallMethod(c, "OnDestroy", null);
                Forget(c);
                c.destroyed = true;
            }
            go.destroyed = true;
            GameObject.sceneObjects.Remove(go);
        }

        static void Forget(Component c)
        {
            coroutines.RemoveAll(co => co.owner == c);
            invokes.RemoveAll(i => i.target == c);
        }

        // Coroutines ----------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            if (routine == null) return co;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && which(c)).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || co.phase != phase || co.lastFrame == Time.frameCount && phase == Coroutine.Phase.Update) continue;
                if (co.waitSeconds > 0f && Time.time + 1e-5f < co.resumeAt) continue;
                if (co.waitSecondsRealtime && Time.realtimeSinceStartup + 1e-5f < co.resumeAt) continue;
                if (co.waitFor != null && !co.waitFor.done) continue;
                Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.waitFor = null; co.waitSeconds = 0f; co.waitSecondsRealtime = false; co.phase = Coroutine.Phase.Update;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stack.Clear(); break; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) { co.waitSeconds = Math.Max(w.seconds, 1e-6f); co.resumeAt = Time.time + w.seconds; }
                else if (y is WaitForSecondsRealtime wr) { co.waitSecondsRealtime = true; co.resumeAt = Time.realtimeSinceStartup + wr.seconds; }
                else if (y is WaitForEndOfFrame) co.phase = Coroutine.Phase.EndOfFrame;
                else if (y is WaitForFixedUpdate) co.phase = Coroutine.Phase.Fixed;
                else if (y is Coroutine other) co.waitFor = other;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        // Invoke --------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.OrderBy(i => i.at).ToList())
            {
                if (!invokes.Contains(i) || i.at > Time.time + 1e-5f) continue;
                if (i.repeat > 0f) i.at += i.repeat;
                else invokes.Remove(i);
                if (i.target && (i.repeat <= 0f || i.target.isActiveAndEnabled)) CallMethod(i.target, i.method, null);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator routine;
        internal bool done;
        internal Phase phase;
        internal float waitSeconds, resumeAt;
        internal bool waitSecondsRealtime;
        internal Coroutine waitFor;
        internal int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner; this.routine = routine; this.methodName = methodName;
            if (routine != null) stack.Push(routine);
        }
        internal bool Runs(IEnumerator r) { return ReferenceEquals(r, routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Unity's WaitForSecondsRealtime is a CustomYieldInstruction with a settable waitTime. This
    /// one is a plain YieldInstruction with a fixed wait, and it works only because Step checks for
    /// its type.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } internal set { frameDelta = value; } }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        internal static bool inFixedStep;
        static float frameDelta;

        internal static void Reset()
        {
            time = 0f; frameDelta = 0f; unscaledDeltaTime = 0f; fixedTime = 0f; fixedDeltaTime = 0.02f;
            frameCount = 0; realtimeSinceStartup = 0f; inFixedStep = false;
        }
    }
}

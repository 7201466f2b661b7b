// Stand-in for the Unity engine's player loop: the scene's root objects, the script lifecycle
// (Awake and OnEnable on first activation, Start before the first Update, Update, LateUpdate, OnGUI,
// OnDisable, OnDestroy), coroutines, destruction at the end of the frame, the clock, and the
// SynchronizationContext on which `async void` methods continue. Tests call Step with the time a
// frame takes; the console program calls Run.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static bool loading;

        /// <summary>
        /// Actions run after every frame, such as the network's own processing.
        /// </summary>
        public static event Action FrameEnded;

        internal static float time;
        internal static float deltaTime = 1f / 60f;
        internal static int frameCount;

        /// <summary>
        /// Empties the scene and the clock, for a fresh start in the same process.
        /// </summary>
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (GameObject root in roots.ToList())
            {
                root.destroyed = true;
            }
            roots.Clear();
            behaviours.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            Resources.Clear();
            GUILayout.Clear();
            time = 0;
            frameCount = 0;
            FrameEnded = null;
            while (context.TryRun())
            {
            }
        }

        /// <summary>
        /// Builds a scene: objects created in build are awoken together once it returns, as a
        /// scene file's are when it loads.
        /// </summary>
        public static void Load(Action build)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            foreach (GameObject root in roots.ToList())
            {
                if (root.activeInHierarchy)
                {
                    Activate(root);
                }
            }
        }

        /// <summary>
        /// Marks an object as a prefab asset: it leaves the scene and only its clones live.
        /// </summary>
        public static T MakePrefab<T>(T prefab) where T : Object
        {
            GameObject go = prefab as GameObject ?? (prefab as Component).gameObject;
            RemoveRoot(go);
            go.isAsset = true;
            return prefab;
        }

        internal static void AddRoot(GameObject g)
        {
            if (!roots.Contains(g))
            {
                roots.Add(g);
            }
        }

        internal static void RemoveRoot(GameObject g)
        {
            roots.Remove(g);
        }

        internal static int RootIndex(GameObject g)
        {
            return roots.IndexOf(g);
        }

        public static IEnumerable<GameObject> Roots()
        {
            return roots.Where(r => !r.destroyed && !r.isAsset).ToList();
        }

        /// <summary>
        /// Every active object in the scene, in hierarchy order (depth first).
        /// </summary>
        public static IEnumerable<GameObject> AllActive()
        {
            foreach (GameObject root in Roots())
            {
                foreach (GameObject g in Walk(root))
                {
                    yield return g;
                }
            }
        }

        static IEnumerable<GameObject> Walk(GameObject g)
        {
            if (g.destroyed || !g.activeSelf)
            {
                yield break;
            }
            yield return g;
            foreach (Transform child in g.transform.children.ToList())
            {
                foreach (GameObject d in Walk(child.gameObject))
                {
                    yield return d;
                }
            }
        }

        internal static void Register(Behaviour b)
        {
            behaviours.Add(b);
        }

        internal static void Awaken(Component c)
        {
            if (loading || !(c is Behaviour b))
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject g)
        {
            if (loading)
            {
                return;
            }
            foreach (GameObject d in Walk(g).ToList())
            {
                foreach (Component c in d.components.ToList())
                {
                    if (d.activeInHierarchy && !c.destroyed)
                    {
                        Awaken(c);
                    }
                }
            }
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (Behaviour b in g.GetComponentsInChildren<Behaviour>(true))
            {
                if (b.onEnableCalled && !b.gameObject.activeInHierarchy)
                {
                    b.onEnableCalled = false;
                    Call(b, "OnDisable");
                }
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (value)
            {
                Awaken(b);
            }
            else if (b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void MarkForDestroy(Object obj)
        {
            if (!toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        /// <summary>
        /// Calls a script's lifecycle method by name, if it has one; an exception is logged and the
        /// loop goes on, as the engine does.
        /// </summary>
        internal static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, method)] = m;
            }
            if (m == null)
            {
                return;
            }
            try
            {
                // A Start or other lifecycle method declared as an IEnumerator only builds an
                // iterator here, so its body never runs, whereas Unity starts such a Start as a
                // coroutine.
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        public static Coroutine StartCoroutine(IEnumerator routine, MonoBehaviour owner, Action onDone)
        {
            Coroutine c = new Coroutine { owner = owner, onDone = onDone };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.stack.Clear();
                    break;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                c.waitFrame = frameCount + 1;
                if (top.Current is WaitForSeconds wait)
                {
                    c.waitUntil = time + wait.seconds;
                    return;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                // Any other yielded value, a Coroutine from StartCoroutine included, waits just
                // one frame in this stub, whereas in Unity yielding a Coroutine waits until that
                // coroutine has finished.
                return;
            }
            c.done = true;
            coroutines.Remove(c);
            c.onDone?.Invoke();
        }

        /// <summary>
        /// Runs one frame that takes dt seconds of game time; input (the console's commands) runs
        /// after the scripts' Update, where the engine's event system handles clicks and drags.
        /// </summary>
        public static void Step(float dt, Action input = null)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            deltaTime = dt;
            time += dt;
            frameCount++;
            RunPosted();

            List<Behaviour> snapshot = behaviours.ToList();
            foreach (Behaviour b in snapshot)
            {
                if (Live(b) && b.awoken && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            // FixedUpdate is never called in this stub, unlike Unity, which calls it on its fixed
            // timestep before Update.
            foreach (Behaviour b in snapshot)
            {
                if (Live(b) && b.started)
                {
                    Call(b, "Update");
                }
            }
            input?.Invoke();
            foreach (Coroutine c in coroutines.ToList())
            {
                // A coroutine whose owner is disabled or inactive is only skipped here and resumes
                // once the owner is live again, whereas Unity keeps it running while the script is
                // disabled and stops it for good when its GameObject is deactivated.
                if (c.owner is object && !Live(c.owner))
                {
                    continue;
                }
                if (!c.done && frameCount >= c.waitFrame && time >= c.waitUntil - 1e-5f)
                {
                    Advance(c);
                }
            }
            foreach (Behaviour b in snapshot)
            {
                if (Live(b) && b.started)
                {
                    Call(b, "LateUpdate");
                }
            }
            GUILayout.BeginFrame();
            // OnGUI is called once per frame here, whereas Unity calls it once for each GUI event,
            // at least a layout and a repaint pass in every frame.
            foreach (Behaviour b in snapshot)
            {
                if (Live(b) && b.started)
                {
                    Call(b, "OnGUI");
                }
            }
            GUILayout.EndFrame();
            FrameEnded?.Invoke();
            ProcessDestroy();
            behaviours.RemoveAll(b => b.destroyed);
            RunPosted();
        }

        static bool Live(Behaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        static void RunPosted()
        {
            int n = 0;
            while (n++ < 10000 && context.TryRun())
            {
            }
        }

        static void ProcessDestroy()
        {
            while (toDestroy.Count > 0)
            {
                Object obj = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (obj.destroyed)
                {
                    continue;
                }
                if (obj is GameObject g)
                {
                    foreach (Behaviour b in g.GetComponentsInChildren<Behaviour>(true))
                    {
                        if (b.onEnableCalled)
                        {
                            Call(b, "OnDisable");
                        }
                        if (b.awoken)
                        {
                            Call(b, "OnDestroy");
                        }
                    }
                    foreach (GameObject d in g.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject))
                    {
                        d.destroyed = true;
                        foreach (Component c in d.components)
                        {
                            c.destroyed = true;
                        }
                    }
                    if (g.transform.parentTransform != null)
                    {
                        g.transform.parentTransform.children.Remove(g.transform);
                    }
                    roots.Remove(g);
                }
                else if (obj is Component c)
                {
                    if (c is Behaviour b && b.awoken)
                    {
                        if (b.onEnableCalled)
                        {
                            Call(b, "OnDisable");
                        }
                        Call(b, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else
                {
                    obj.destroyed = true;
                }
            }
        }

        /// <summary>
        /// Runs frames in real time, taking console commands from input between frames, until a
        /// quit command, the end of input, or until stop returns true.
        /// </summary>
        public static void Run(System.IO.TextReader input, Func<bool> stop = null)
        {
            EngineConsole console = new EngineConsole(input);
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!console.Quit && (stop == null || !stop()))
            {
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Max(now - last, 0.001), console.RunPending);
                last = now;
                Thread.Sleep(15);
            }
            Quit();
        }

        /// <summary>
        /// Ends the program as the engine does: OnApplicationQuit, then OnDisable and OnDestroy.
        /// </summary>
        public static void Quit()
        {
            foreach (Behaviour b in behaviours.ToList())
            {
                if (!b.destroyed && b.awoken)
                {
                    Call(b, "OnApplicationQuit");
                }
            }
            foreach (GameObject root in Roots())
            {
                MarkForDestroy(root);
            }
            ProcessDestroy();
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public bool TryRun()
            {
                if (!queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
                {
                    return false;
                }
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return true;
            }
        }
    }
}

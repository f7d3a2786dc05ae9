// Stand-in for the Unity engine (UnityEngine): the player loop with simulated time, script messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnableSent;
        [NonSerialized] internal Action update, fixedUpdate, lateUpdate;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutine(routine);
        public void StopAllCoroutines() => PlayerLoop.StopAllCoroutines(this);
        public void Invoke(string methodName, float time) => PlayerLoop.Invoke(this, methodName, time);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
    }

    public class YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, FixedStep, Seconds, Nested }

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutine waiter;
        internal Wait wait;
        internal double resumeAt;
        internal bool done;
    }

    // What the host runs: one call of Frame is one rendered frame of 1/60 s, with fixed steps of Time.fixedDeltaTime.
    public static class PlayerLoop
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> starting = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour target, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly List<(Object target, double at)> destroying = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<GameObject> building;
        private static int fixedStep;

        public static void Run(float seconds)
        {
            var end = Time.clock + seconds - FrameTime / 2;
            while (Time.clock < end)
                Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            Time.clock = Time.frameCount * (double)FrameTime;
            while (Time.fixedClock + Time.fixedDeltaTime <= Time.clock + 1e-6)
            {
                Time.inFixedStep = true;
                Time.fixedClock += Time.fixedDeltaTime;
                fixedStep++;
                RunStarts();
                ForEach(b => b.fixedUpdate);
                Physics2D.Simulate(Time.fixedDeltaTime);
                Resume(c => c.wait == Coroutine.Wait.FixedStep && c.resumeAt < fixedStep);
                Time.inFixedStep = false;
            }
            RunStarts();
            ForEach(b => b.update);
            Resume(c => c.wait == Coroutine.Wait.Frame ? c.resumeAt < Time.frameCount : c.wait == Coroutine.Wait.Seconds && c.resumeAt <= Time.clock);
            for (var i = 0; i < invokes.Count; i++)
            {
                var (target, method, at) = invokes[i];
                if (target && at > Time.clock)
                    continue;
                invokes.RemoveAt(i--);
                if (target)
                    Send(target, method);
            }
            ForEach(b => b.lateUpdate);
            Input.EndFrame();
            for (var i = 0; i < destroying.Count; i++)
            {
                if (destroying[i].at > Time.clock)
                    continue;
                var target = destroying[i].target;
                destroying.RemoveAt(i--);
                DestroyNow(target);
            }
            behaviours.RemoveAll(b => b.isDestroyed);
            coroutines.RemoveAll(c => c.done);
            SceneManagement.SceneManager.EndFrame();
        }

        // Objects made while a scene is built wake up together once it is complete, as a loaded scene does.
        internal static void Build(Action build)
        {
            building = new List<GameObject>();
            try
            {
                build();
            }
            finally
            {
                var built = building;
                building = null;
                foreach (var go in built)
                    if (go.transform.parent == null)
                        Activate(go);
            }
        }

        internal static void Created(GameObject go) => building?.Add(go);

        internal static void Activate(GameObject go)
        {
            if (building != null || go.isDestroyed || !go.activeInHierarchy)
                return;
            foreach (var component in go.components.ToArray())
            {
                Activate(component);
                if (!go.activeInHierarchy)
                    return;
            }
            foreach (var child in go.transform.children.ToArray())
                Activate(child.gameObject);
        }

        internal static void Activate(Component component)
        {
            if (building != null || !(component is MonoBehaviour behaviour) || behaviour.isDestroyed || !behaviour.gameObject.activeInHierarchy)
                return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.update = Bind(behaviour, "Update");
                behaviour.fixedUpdate = Bind(behaviour, "FixedUpdate");
                behaviour.lateUpdate = Bind(behaviour, "LateUpdate");
                if (behaviour.update != null || behaviour.fixedUpdate != null || behaviour.lateUpdate != null)
                    behaviours.Add(behaviour);
                starting.Add(behaviour);
                Send(behaviour, "Awake");
            }
            Refresh(behaviour);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Refresh(behaviour);
                StopAllCoroutines(behaviour);
            }
        }

        // Sends OnEnable or OnDisable when the behaviour starts or stops running.
        internal static void Refresh(MonoBehaviour behaviour)
        {
            var running = behaviour.awoken && !behaviour.isDestroyed && behaviour.isActiveAndEnabled;
            if (running == behaviour.onEnableSent)
                return;
            behaviour.onEnableSent = running;
            Send(behaviour, running ? "OnEnable" : "OnDisable");
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target)
                destroying.Add((target, delay > 0 ? Time.clock + delay : 0));
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case null:
                // A Transform is passed over silently here, while Unity refuses to destroy a
                // Transform and logs an error saying to destroy its GameObject instead.
                case Transform _:
                    return;
                case GameObject go when go:
                    go.transform.parent?.children.Remove(go.transform);
                    DestroyTree(go);
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            foreach (var component in go.components.ToArray())
                DestroyComponent(component);
            go.isDestroyed = true;
            GameObject.all.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            if (component.isDestroyed)
                return;
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.onEnableSent)
                {
                    behaviour.onEnableSent = false;
                    Send(behaviour, "OnDisable");
                }
                StopAllCoroutines(behaviour);
                if (behaviour.awoken)
                    Send(behaviour, "OnDestroy");
            }
            component.isDestroyed = true;
            if (!(component is Transform))
                component.gameObject.components.Remove(component);
            component.OnDetached();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
                coroutine.done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in coroutines)
                if (coroutine.owner == (object)owner)
                    coroutine.done = true;
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay) => invokes.Add((target, method, Time.clock + delay));

        internal static void CancelInvoke(MonoBehaviour target, string method) => invokes.RemoveAll(i => i.target == target && i.method == method);

        private static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                more = false;
            }
            if (coroutine.done)
                return;
            if (!more)
            {
                coroutine.done = true;
                if (coroutine.waiter != null && !coroutine.waiter.done)
                    Step(coroutine.waiter);
                return;
            }
            switch (coroutine.routine.Current)
            {
                case WaitForFixedUpdate _:
                    coroutine.wait = Coroutine.Wait.FixedStep;
                    coroutine.resumeAt = fixedStep;
                    break;
                case WaitForSeconds seconds:
                    coroutine.wait = Coroutine.Wait.Seconds;
                    coroutine.resumeAt = Time.time + seconds.seconds;
                    break;
                case Coroutine inner:
                    WaitFor(coroutine, inner);
                    break;
                case IEnumerator inner:
                    WaitFor(coroutine, StartCoroutine(coroutine.owner, inner));
                    break;
                default:
                    coroutine.wait = Coroutine.Wait.Frame;
                    coroutine.resumeAt = Time.frameCount;
                    break;
            }
        }

        private static void WaitFor(Coroutine coroutine, Coroutine inner)
        {
            coroutine.wait = Coroutine.Wait.Nested;
            if (inner.done)
                Step(coroutine);
            else
                inner.waiter = coroutine;
        }

        private static void Resume(Func<Coroutine, bool> ready)
        {
            var count = coroutines.Count;
            for (var i = 0; i < count; i++)
            {
                var coroutine = coroutines[i];
                if (!coroutine.done && ready(coroutine))
                    Step(coroutine);
            }
        }

        private static void RunStarts()
        {
            for (var i = 0; i < starting.Count; i++)
            {
                var behaviour = starting[i];
                if (!behaviour.isDestroyed && !behaviour.isActiveAndEnabled)
                    continue;
                starting.RemoveAt(i--);
                if (behaviour.isDestroyed)
                    continue;
                behaviour.started = true;
                if (Send(behaviour, "Start") is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            }
        }

        private static void ForEach(Func<MonoBehaviour, Action> message)
        {
            var count = behaviours.Count;
            for (var i = 0; i < count; i++)
            {
                var behaviour = behaviours[i];
                var action = message(behaviour);
                if (action == null || !behaviour.started || behaviour.isDestroyed || !behaviour.isActiveAndEnabled)
                    continue;
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        private static MethodInfo Method(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name), out var method))
                return method;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            return methods[(type, name)] = method;
        }

        private static Action Bind(MonoBehaviour behaviour, string name)
        {
            var method = Method(behaviour.GetType(), name, 0);
            return method == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), behaviour, method);
        }

        // Calls a script message by name, as Unity does, logging what it throws.
        internal static object Send(object target, string name, params object[] args)
        {
            var method = Method(target.GetType(), name, args.Length);
            try
            {
                return method?.Invoke(target, args);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
                return null;
            }
        }
    }
}

// The host-facing part of the engine stand-in: it holds the live objects, sends the scripts' messages and runs one frame
// at a time (Start, Update, coroutines, LateUpdate, the GUI pass, end-of-frame coroutines, then the destroys that are due).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<Object> Live = new List<Object>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> DestroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<Object> LiveObjects => Live;

        /// <summary>
        /// Runs one frame: the clock moves by deltaTime, then Start (once, before the first Update), Update, the
        /// coroutines that are due, LateUpdate, OnGUI (one GUI pass), the end-of-frame coroutines and the destroys that
        /// are due.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // Time.deltaTime and Time.time here take the whole step, however long it is, whereas
            // the engine holds Time.deltaTime to Time.maximumDeltaTime, which is a third of a
            // second by default.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;

            var behaviours = Live.OfType<MonoBehaviour>().ToArray();
            foreach (var behaviour in behaviours)
            {
                if (!behaviour.Destroyed && behaviour.isActiveAndEnabled && !behaviour.Started)
                {
                    behaviour.Started = true;
                    if (Send(behaviour, "Start") is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
            SendToRunning(behaviours, "Update");
            ResumeCoroutines(false);
            SendToRunning(behaviours, "LateUpdate");
            GUIEvents.BeginPass();
            SendToRunning(behaviours, "OnGUI");
            GUIEvents.EndPass();
            ResumeCoroutines(true);
            DestroyDue();
            Live.RemoveAll(o => o.Destroyed);
        }

        /// <summary>Destroys every object and coroutine at once and rewinds the clock (a fresh scene).</summary>
        public static void Reset()
        {
            foreach (var root in Live.OfType<GameObject>().Where(g => g.transform.parent is null).ToArray())
            {
                DestroyNow(root);
            }
            foreach (var other in Live.ToArray())
            {
                DestroyNow(other);
            }
            Live.Clear();
            Coroutines.Clear();
            DestroyQueue.Clear();
            Time.frameCount = 0;
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
        }

        private static void SendToRunning(IEnumerable<MonoBehaviour> behaviours, string message)
        {
            foreach (var behaviour in behaviours)
            {
                if (!behaviour.Destroyed && behaviour.isActiveAndEnabled && behaviour.Started)
                {
                    Send(behaviour, message);
                }
            }
        }

        #region Messages

        internal static object Send(object target, string message)
        {
            var method = FindMessage(target.GetType(), message);
            if (method is null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out var found))
            {
                return found;
            }
            for (var t = type; t is not null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found is not null)
                {
                    break;
                }
            }
            Messages[(type, message)] = found;
            return found;
        }

        #endregion

        #region Life cycle

        internal static void Register(Object target)
        {
            Live.Add(target);
        }

        /// <summary>Awake and OnEnable of a new asset (ScriptableObject.CreateInstance, Instantiate).</summary>
        internal static void Awake(ScriptableObject asset)
        {
            Send(asset, "Awake");
            Send(asset, "OnEnable");
        }

        /// <summary>Sends Awake and OnEnable to a component that was just added, when its object is active.</summary>
        internal static void RefreshComponent(Component component)
        {
            if (component.Destroyed || component.gameObject.Suspended)
            {
                return;
            }
            if (!component.Awoken && component.gameObject.activeInHierarchy)
            {
                component.Awoken = true;
                if (component is MonoBehaviour)
                {
                    Send(component, "Awake");
                }
            }
            if (component is Behaviour behaviour)
            {
                SyncEnabled(behaviour);
            }
        }

        /// <summary>Sends OnEnable or OnDisable when a behaviour's effective state no longer matches the last message.</summary>
        internal static void SyncEnabled(Behaviour behaviour)
        {
            var running = behaviour.enabled && behaviour.Awoken && !behaviour.Destroyed && !behaviour.gameObject.Suspended
                          && behaviour.gameObject.activeInHierarchy;
            if (running && !behaviour.EnableCalled)
            {
                behaviour.EnableCalled = true;
                Send(behaviour, "OnEnable");
            }
            else if (!running && behaviour.EnableCalled)
            {
                behaviour.EnableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        /// <summary>After an activation, deactivation or reparenting: Awake, OnEnable and OnDisable down the hierarchy.</summary>
        internal static void RefreshActiveState(GameObject gameObject)
        {
            if (gameObject.Destroyed || gameObject.Suspended)
            {
                return;
            }
            var active = gameObject.activeInHierarchy;
            foreach (var component in gameObject.Components.ToArray())
            {
                if (component.Destroyed)
                {
                    continue;
                }
                RefreshComponent(component);
                if (!active && component is MonoBehaviour behaviour)
                {
                    StopAllCoroutines(behaviour);
                }
            }
            foreach (var child in gameObject.transform.Children.ToArray())
            {
                RefreshActiveState(child.gameObject);
            }
        }

        internal static void ScheduleDestroy(Object target, float time)
        {
            DestroyQueue.Add((target, time));
        }

        private static void DestroyDue()
        {
            while (true)
            {
                var due = DestroyQueue.Where(d => d.time <= Time.time).ToArray();
                if (due.Length == 0)
                {
                    return;
                }
                DestroyQueue.RemoveAll(d => d.time <= Time.time);
                foreach (var (target, _) in due)
                {
                    DestroyNow(target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.Destroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    gameObject.transform.DetachRaw();
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    component.gameObject.Components.Remove(component);
                    break;
                default:
                    if (target is ScriptableObject)
                    {
                        Send(target, "OnDisable");
                        Send(target, "OnDestroy");
                    }
                    target.Destroyed = true;
                    break;
            }
        }

        /// <summary>
        /// Destroys a hierarchy as the engine does: every behaviour of it is disabled first (parents first), then every
        /// awake script gets OnDestroy, and only then is the whole hierarchy gone.
        /// </summary>
        private static void DestroyGameObject(GameObject gameObject)
        {
            var hierarchy = new List<GameObject>();
            Collect(gameObject, hierarchy);
            var components = hierarchy.SelectMany(g => g.Components.ToArray()).Where(c => !c.Destroyed).ToArray();
            foreach (var component in components)
            {
                Disable(component);
            }
            foreach (var component in components)
            {
                SendDestroy(component);
            }
            foreach (var part in hierarchy)
            {
                foreach (var component in part.Components)
                {
                    component.Destroyed = true;
                }
                part.Destroyed = true;
            }
        }

        private static void Collect(GameObject gameObject, List<GameObject> hierarchy)
        {
            hierarchy.Add(gameObject);
            foreach (var child in gameObject.transform.Children)
            {
                Collect(child.gameObject, hierarchy);
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.Destroyed)
            {
                return;
            }
            Disable(component);
            SendDestroy(component);
            component.Destroyed = true;
        }

        private static void Disable(Component component)
        {
            if (component is Behaviour behaviour && behaviour.EnableCalled)
            {
                behaviour.EnableCalled = false;
                Send(behaviour, "OnDisable");
            }
            if (component is MonoBehaviour mono)
            {
                StopAllCoroutines(mono);
            }
        }

        private static void SendDestroy(Component component)
        {
            if (component is MonoBehaviour { Awoken: true } mono)
            {
                Send(mono, "OnDestroy");
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine is null)
            {
                Debug.LogException(new NullReferenceException("routine is null"));
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine is not null)
            {
                Finish(coroutine);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToArray())
            {
                Finish(coroutine);
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (coroutine.Done)
                {
                    continue;
                }
                if (endOfFrame != coroutine.WaitingForEndOfFrame || coroutine.WaitingFor is not null)
                {
                    continue;
                }
                if (!endOfFrame && (Time.frameCount < coroutine.ResumeFrame || Time.time < coroutine.ResumeTime))
                {
                    continue;
                }
                coroutine.WaitingForEndOfFrame = false;
                Advance(coroutine);
            }
            Coroutines.RemoveAll(c => c.Done);
        }

        /// <summary>
        /// Runs a coroutine to its next wait: null (and anything unknown) waits a frame, WaitForSeconds until the clock
        /// reaches it, WaitForEndOfFrame until the frame's end, a Coroutine until it ends; an IEnumerator (a
        /// CustomYieldInstruction among them) runs nested, and its caller goes on when it ends.
        /// </summary>
        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                if (coroutine.Stack.Count == 0)
                {
                    Finish(coroutine);
                    return;
                }
                var top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.Done)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    continue;
                }
                coroutine.ResumeTime = float.NegativeInfinity;
                coroutine.ResumeFrame = Time.frameCount + 1;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        coroutine.ResumeTime = Time.time + wait.Seconds;
                        return;
                    case WaitForEndOfFrame:
                        coroutine.WaitingForEndOfFrame = true;
                        return;
                    case Coroutine other:
                        if (other.Done)
                        {
                            continue;
                        }
                        coroutine.WaitingFor = other;
                        return;
                    case IEnumerator nested:
                        coroutine.Stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            if (coroutine.Done)
            {
                return;
            }
            coroutine.Done = true;
            coroutine.Stack.Clear();
            foreach (var waiting in Coroutines.Where(c => ReferenceEquals(c.WaitingFor, coroutine)).ToArray())
            {
                waiting.WaitingFor = null;
                Advance(waiting);
            }
        }

        #endregion
    }
}

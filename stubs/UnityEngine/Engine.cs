// Stand-in for the Unity engine's player loop and runtime services (UnityEngine.CoreModule): Time,
// Application, Screen, Debug, coroutines and their yields. EngineLoop exists only in this stand-in:
// a host (the example or a test) steps frames with it, as Unity's own loop would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; private set; } = 0.02f;
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;

        /// <summary>One frame is also one physics step.</summary>
        internal static void Advance(float seconds)
        {
            deltaTime = fixedDeltaTime = seconds * timeScale;
            time += deltaTime;
            unscaledTime += seconds;
            realtimeSinceStartup += seconds;
        }
    }

    public static class Application
    {
        public static bool isFocused => true;
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        private readonly IEnumerator _routine;
        private Func<bool> _waiting;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _routine = routine;
        }

        /// <summary>Runs the routine to its next yield unless that yield still waits; null and WaitForFixedUpdate wait one frame.</summary>
        internal void Tick()
        {
            if (!Owner.gameObject.activeInHierarchy || (_waiting != null && _waiting())) return;
            if (!_routine.MoveNext())
            {
                EngineLoop.Coroutines.Remove(this);
                return;
            }
            switch (_routine.Current)
            {
                case WaitForSeconds wait:
                    var resumeAt = Time.time + wait.seconds;
                    _waiting = () => Time.time < resumeAt;
                    break;
                case WaitForSecondsRealtime wait:
                    var resumeAtRealtime = Time.realtimeSinceStartup + wait.seconds;
                    _waiting = () => Time.realtimeSinceStartup < resumeAtRealtime;
                    break;
                default:
                    _waiting = null;
                    break;
            }
        }
    }

    /// <summary>
    /// Stand-in only: steps Unity's frame by hand. Step advances Time, calls Update on every active
    /// MonoBehaviour, runs the coroutines, then calls OnGUI with a Repaint event; when the frame's
    /// GUI labels differ from the last frame's, it prints them once. Reset destroys the scene.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<string> _labels = new List<string>();
        private static string _shownLabels = "";

        /// <summary>The texts that GUI.Label drew in the last frame.</summary>
        public static IReadOnlyList<string> Labels => _labels;

        public static void Step(float seconds = 1f / 60f)
        {
            Time.Advance(seconds);
            foreach (var behaviour in Behaviours()) Send(behaviour, "Update");
            foreach (var coroutine in Coroutines.ToArray()) coroutine.Tick();
            _labels.Clear();
            Event.current = new Event { type = EventType.Repaint };
            foreach (var behaviour in Behaviours()) Send(behaviour, "OnGUI");
            var shown = string.Join("  |  ", Labels);
            if (shown != _shownLabels) Console.WriteLine(shown.Length == 0 ? "[GUI] (nothing shown)" : "[GUI] " + shown);
            _shownLabels = shown;
        }

        public static void Reset()
        {
            foreach (var obj in Object.Live.ToArray()) Object.Destroy(obj);
            Coroutines.Clear();
            _shownLabels = "";
        }

        private static MonoBehaviour[] Behaviours() => Object.FindObjectsOfType<MonoBehaviour>().Where(behaviour => behaviour.enabled).ToArray();

        /// <summary>Calls a Unity message such as Awake or OnDestroy, declared at any level of the type, if it has one.</summary>
        internal static void AddLabel(string text) => _labels.Add(text);

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            for (var type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(behaviour, null);
                return;
            }
        }
    }
}

// Part of the plain stand-in for the Unity engine (not Unity's code): the player loop that runs the
// scripts' messages a frame at a time, coroutines, time, input, and the small static services.
// PlayerLoop.Step, PlayerLoop.Clear, Input.SetAxis and Input.Press are the host's side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set by Application.Quit; the loop then runs no more frames.</summary>
        public static bool quit { get; internal set; }

        /// <summary>Empties the scene and resets time, input and the quit flag.</summary>
        public static void Clear()
        {
            GameObject.all.Clear();
            coroutines.Clear();
            Physics.inside.Clear();
            Input.Clear();
            Time.time = 0;
            Time.frameCount = 0;
            Cursor.lockState = CursorLockMode.None;
            quit = false;
        }

        /// <summary>One frame of Time.deltaTime.</summary>
        public static void Step()
        {
            if (quit)
            {
                return;
            }
            Time.frameCount++;
            Time.time += Time.deltaTime;
            StartNewScripts();
            Broadcast("FixedUpdate");
            Physics.CheckTriggers();
            Broadcast("Update");
            foreach (var coroutine in coroutines.ToArray().Where(c => c.Ready && c.owner.gameObject.activeInHierarchy))
            {
                coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            var animators = Object.FindObjectsOfType<Animator>().ToList();
            animators.ForEach(animator => animator.Advance());
            foreach (var animator in animators)
            {
                animator.StartIKPass();
                foreach (var script in animator.gameObject.components.OfType<MonoBehaviour>())
                {
                    Send(script, "OnAnimatorIK", 0);
                }
            }
            Broadcast("LateUpdate");
            Input.EndFrame();
        }

        // Like a scene load: every new script gets Awake, then every one gets Start; scripts that
        // these create (Instantiate) follow in the same frame.
        private static void StartNewScripts()
        {
            List<MonoBehaviour> pending;
            while ((pending = Object.FindObjectsOfType<MonoBehaviour>().Where(s => !s.started).ToList()).Count > 0)
            {
                foreach (var script in pending.Where(s => !s.awoken))
                {
                    script.awoken = true;
                    Send(script, "Awake");
                }
                foreach (var script in pending)
                {
                    script.started = true;
                    Send(script, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var script in Object.FindObjectsOfType<MonoBehaviour>().Where(s => s.started))
            {
                Send(script, message);
            }
        }

        /// <summary>Calls the script's method of that name, private ones too, as Unity does.</summary>
        internal static void Send(MonoBehaviour script, string message, params object[] arguments)
        {
            var key = (script.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (method != null && script.gameObject.activeInHierarchy)
            {
                try
                {
                    method.Invoke(script, method.GetParameters().Length == 0 ? null : arguments);
                }
                catch (TargetInvocationException e)
                {
                    // As in Unity, a script's exception is logged and the frame goes on.
                    Debug.LogError(e.InnerException);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object wait;
        private float resumeAt;
        private int frame;
        private Coroutine waiter;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready => !done && frame != Time.frameCount && (wait == null
            || (wait is WaitForSeconds ? Time.time >= resumeAt - 1e-4f : wait is WaitUntil until && until.predicate()));

        /// <summary>Runs to the next yield; a finished coroutine resumes the one that waits on it.</summary>
        internal void Step()
        {
            frame = Time.frameCount;
            while (routine.MoveNext())
            {
                wait = routine.Current;
                if (wait is Coroutine inner)
                {
                    if (inner.done)
                    {
                        continue;
                    }
                    inner.waiter = this;
                }
                resumeAt = wait is WaitForSeconds seconds ? Time.time + seconds.seconds : 0;
                return;
            }
            done = true;
            waiter?.Step();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        Escape
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> pressed = new HashSet<string>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0;
        public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key.ToString());

        /// <summary>The host holds an axis at a value until it sets it again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        /// <summary>The host presses a button or key (by name) for the next frame.</summary>
        public static void Press(string name) => pressed.Add(name);

        internal static void EndFrame() => pressed.Clear();

        internal static void Clear()
        {
            axes.Clear();
            pressed.Clear();
        }
    }

    public static class Application
    {
        public static void Quit() => PlayerLoop.quit = true;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Logs go to standard error; lines are not drawn (no renderer).</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default) { }
    }
}

// Stand-in for the Unity engine (UnityEngine), which can't run here: the frame loop that the start
// drives in the engine's place, game time, the phone's screen and touches, quitting and PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The engine's part, for the start: runs frames and sends messages to behaviours.</summary>
    public static class Engine
    {
        internal class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator steps;
            internal int frame;
            internal double wake;
        }

        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Destroys every object, so that a new scene can be built.</summary>
        public static void Clear()
        {
            foreach (Component c in components.ToArray())
                Object.Destroy(c.gameObject);
            routines.Clear();
            Input.Clear();
            Application.quitRequested = false;
        }

        /// <summary>
        /// One frame: Awake for every new behaviour, then Start for them, Update, the coroutines that
        /// are due, falling bodies; then the frame's input is gone.
        /// </summary>
        public static void Frame()
        {
            Time.frameCount++;
            List<MonoBehaviour> fresh = Behaviours().Where(b => !b.seen && b.gameObject.activeInHierarchy).ToList();
            foreach (MonoBehaviour b in fresh)
            {
                b.seen = true;
                Call(b, "Awake");
            }
            foreach (MonoBehaviour b in fresh)
                Call(b, "Start");
            foreach (MonoBehaviour b in Behaviours())
                if (b.seen && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                    Call(b, "Update");
            foreach (Routine r in routines.ToArray())
            {
                bool stopped = r.owner.destroyed || !r.owner.gameObject.activeInHierarchy;
                if (stopped || r.frame < Time.frameCount && Time.seconds >= r.wake)
                {
                    routines.Remove(r);
                    if (!stopped)
                        Resume(r);
                }
            }
            foreach (Rigidbody body in components.OfType<Rigidbody>().ToArray())
                if (!body.isKinematic && body.gameObject.activeInHierarchy)
                    body.Fall();
            Input.Clear();
        }

        /// <summary>Calls the named message, such as OnApplicationPause, on every behaviour that has it.</summary>
        public static void Send(string message, object value)
        {
            foreach (MonoBehaviour b in Behaviours())
                Call(b, message, value);
        }

        internal static void Resume(Routine r)
        {
            if (!r.steps.MoveNext())
                return;
            r.frame = Time.frameCount;
            r.wake = r.steps.Current is WaitForSeconds wait ? Time.seconds + wait.seconds - 1e-6 : 0;
            routines.Add(r);
        }

        static List<MonoBehaviour> Behaviours() => components.OfType<MonoBehaviour>().ToList();

        static void Call(MonoBehaviour b, string name, params object[] args)
        {
            (Type, string) key = (b.GetType(), name);
            if (!messages.TryGetValue(key, out MethodInfo method))
                messages[key] = method = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && method.GetParameters().Length == args.Length)
                method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public static class Time
    {
        internal static int frameCount;
        internal static double seconds => frameCount / 60.0;

        /// <summary>Every frame lasts a sixtieth of a second.</summary>
        public static float deltaTime => 1f / 60f;
        public static float time => (float)seconds;
    }

    /// <summary>The phone's screen, in pixels.</summary>
    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum KeyCode { Escape = 27 }

    /// <summary>What the start sets is seen only in the next frame.</summary>
    public static class Input
    {
        static bool down, up;
        static KeyCode? keyUp;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyUp(KeyCode key) => keyUp == key;

        public static void Press(Vector2 at)
        {
            down = true;
            mousePosition = at;
        }

        public static void Release(Vector2 at)
        {
            up = true;
            mousePosition = at;
        }

        public static void ReleaseKey(KeyCode key) => keyUp = key;

        internal static void Clear()
        {
            down = up = false;
            keyUp = null;
        }
    }

    public static class Application
    {
        /// <summary>Set by Quit, for the start to end the program.</summary>
        public static bool quitRequested { get; internal set; }

        public static void Quit() => quitRequested = true;
    }

    /// <summary>Kept in a small text file in the working folder, so values outlive a run.</summary>
    public static class PlayerPrefs
    {
        const string path = "PlayerPrefs.txt";

        static Dictionary<string, int> Load() => File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> all = Load();
            all[key] = value;
            File.WriteAllLines(path, all.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}

// The engine's stand-in, not Unity: the one scene, its player loop and what the scripts read of it
// (time, keys, the application, the screen, the console). The host calls Player. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<GameObject> destroying = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static int frameCount;

        // The host presses a key for the next frame.
        public static void Press(KeyCode key) => keys.Add(key);

        // One frame of the player loop.
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in Behaviours().Where(b => !b.started)) { b.started = true; b.Send("Start"); }
            foreach (var b in Behaviours().Where(b => b.started)) b.Send("Update");
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
                if (invokes.Remove(i) && i.owner) i.owner.Send(i.method);
            foreach (var c in coroutines.Where(c => c.Due).ToList()) c.Step();
            foreach (var a in Object.FindObjectsOfType<Animator>()) a.Update(deltaTime);
            foreach (var b in Behaviours().Where(b => b.started)) b.Send("LateUpdate");
            keys.Clear();
            DestroyPending();
        }

        // Quits as Unity does: OnApplicationQuit on every behaviour, then every object destroyed.
        public static void Quit()
        {
            foreach (var b in scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList()) b.Send("OnApplicationQuit");
            destroying.AddRange(scene);
            DestroyPending();
            invokes.Clear();
            coroutines.Clear();
        }

        static List<MonoBehaviour> Behaviours() => Object.FindObjectsOfType<MonoBehaviour>().ToList();

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var b in go.components.OfType<Behaviour>().ToList()) b.Awaken();
            foreach (var child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        static void DestroyPending()
        {
            foreach (var go in destroying.ToList()) Destroy(go);
            destroying.Clear();
        }

        static void Destroy(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.awake).ToList()) b.Send("OnDestroy");
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            go.transform.parent?.children.Remove(go.transform);
            scene.Remove(go);
        }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        int frame;
        float time;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            Player.coroutines.Add(this);
            Step();
        }

        /// <summary>
        /// A coroutine keeps running while its object is inactive and only halts once the owner is
        /// destroyed. Unity stops coroutines when the object is deactivated.
        /// </summary>
        internal bool Due => owner && Player.frameCount > frame && Time.time >= time;

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext()) { Player.coroutines.Remove(this); return; }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Player.coroutines.Remove(this);
                return;
            }
            frame = Player.frameCount;
            // Anything yielded other than WaitForSeconds, including a nested Coroutine, resumes on
            // the next frame here. Unity waits for a yielded coroutine to finish.
            time = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode { F1 = 282, F9 = 290, F10 = 291, F11 = 292, F12 = 293 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Player.keys.Contains(key);
    }

    // The standalone player, not the editor: NetworkManager's window code calls user32 for real.
    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed size in this stub, whereas Unity reports the real display.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message, Object context = null) => Console.WriteLine($"Error: {message}");
    }
}

// Stand-in for Unity's player loop and Time (Unity): a fixed-step frame loop the host drives. Written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Time
{
    internal static double now;
    internal static double unscaledNow;

    public static float time => (float)now;
    public static float unscaledTime => (float)unscaledNow;
    public static float deltaTime { get; internal set; } = 0.02f;
    /// <summary>
    /// This is read-only and always equals EngineLoop.FrameTime, so the step can only change
    /// through that field. Unity lets fixedDeltaTime be set directly.
    /// </summary>
    public static float fixedDeltaTime => EngineLoop.FrameTime;
    public static float timeScale { get; set; } = 1;
    public static int frameCount { get; internal set; }
}

// Host-facing frame loop: one Step is one frame.
public static class EngineLoop
{
    internal sealed class Invocation
    {
        public readonly MonoBehaviour owner;
        public readonly string method;
        public readonly float repeat;
        public double due;

        public Invocation(MonoBehaviour owner, string method, float delay, float repeat)
        {
            this.owner = owner;
            this.method = method;
            this.repeat = repeat;
            due = Time.now + delay;
        }
    }

    public static float FrameTime = 0.02f;

    public static event Action BeforeUpdate;
    public static event Action PhysicsStep;
    public static event Action NetworkTick;

    static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Invocation> invokes = new List<Invocation>();
    static readonly List<(Object target, double due)> destroys = new List<(Object, double)>();

    internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);

    internal static void QueueDestroy(Object obj, float delay) => destroys.Add((obj, Time.now + Math.Max(0, delay)));

    public static void Run(float seconds)
    {
        int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
        for (int i = 0; i < frames; i++)
        {
            Step();
        }
    }

    public static void Step()
    {
        Time.frameCount++;
        // deltaTime is always FrameTime scaled by timeScale, unlike Unity, which measures how long
        // each frame really took.
        Time.deltaTime = FrameTime * Time.timeScale;
        Time.now += Time.deltaTime;
        Time.unscaledNow += FrameTime;

        Raise(BeforeUpdate);
        SceneManager.ProcessPending();

        behaviours.RemoveAll(b => b.isDestroyed);
        MonoBehaviour[] snapshot = behaviours.ToArray();
        foreach (MonoBehaviour b in snapshot)
        {
            if (!b.started && b.IsRunning)
            {
                b.started = true;
                Messages.Call(b, "Start", null, false);
            }
        }
        // No FixedUpdate message is ever sent, and PhysicsStep fires only after LateUpdate. Unity
        // calls FixedUpdate and steps physics before Update.
        CallAll(snapshot, "Update");
        RunInvokes();
        RunCoroutines(false);
        CallAll(snapshot, "LateUpdate");
        RunCoroutines(true);

        Raise(PhysicsStep);
        Raise(NetworkTick);
        RunDestroys();
    }

    // Like Unity, an exception in one system is logged and the frame goes on.
    static void Raise(Action handlers)
    {
        foreach (Action a in handlers?.GetInvocationList() ?? new Delegate[0])
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    static void CallAll(MonoBehaviour[] snapshot, string message)
    {
        foreach (MonoBehaviour b in snapshot)
        {
            if (b.started && b.IsRunning)
            {
                Messages.Call(b, message, null, false);
            }
        }
    }

    static void RunInvokes()
    {
        foreach (Invocation inv in invokes.ToArray())
        {
            if (inv.owner.isDestroyed)
            {
                invokes.Remove(inv);
                continue;
            }
            if (Time.now + 1e-6 < inv.due || !inv.owner.gameObject.activeInHierarchy || !invokes.Contains(inv))
            {
                continue;
            }
            if (inv.repeat > 0)
            {
                inv.due += inv.repeat;
            }
            else
            {
                invokes.Remove(inv);
            }
            if (!Messages.Call(inv.owner, inv.method, null, false))
            {
                Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
            }
        }
    }

    static void RunCoroutines(bool endOfFrame)
    {
        coroutines.RemoveAll(c => c.done);
        foreach (Coroutine c in coroutines.ToArray())
        {
            if (c.done)
            {
                continue;
            }
            if (c.owner.isDestroyed || !c.owner.gameObject.activeInHierarchy)
            {
                c.done = true;
            }
            else if (endOfFrame ? c.atEndOfFrame : c.Ready())
            {
                c.Advance();
            }
        }
    }

    static void RunDestroys()
    {
        for (int pass = 0; pass < 10 && destroys.Count > 0; pass++)
        {
            var due = destroys.FindAll(d => d.due <= Time.now + 1e-6);
            if (due.Count == 0)
            {
                return;
            }
            destroys.RemoveAll(d => d.due <= Time.now + 1e-6);
            foreach (var d in due)
            {
                Object.DestroyNow(d.target);
            }
        }
    }

    // Destroys everything, clears scenes, prefabs, scene builders and loaded assets; time back to 0.
    public static void Reset()
    {
        SceneManager.ResetAll();
        Resources.ResetAll();
        behaviours.Clear();
        coroutines.Clear();
        invokes.Clear();
        destroys.Clear();
        Time.now = 0;
        Time.unscaledNow = 0;
        Time.frameCount = 0;
        Time.deltaTime = FrameTime;
        Time.timeScale = 1;
        Application.ResetState();
        InputSystem.InputSystem.ResetActions();
    }
}

// Stand-in for Unity's coroutine types (Unity): Coroutine, yield instructions, AsyncOperation. Written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public sealed class WaitForEndOfFrame : YieldInstruction
{
}

public class AsyncOperation : YieldInstruction
{
    Action<AsyncOperation> completedHandlers;
    bool completedRaised;

    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    /// <summary>
    /// Nothing in this class reads it, so here it is only stored; in Unity, a scene load left at
    /// false stops at progress 0.9 and does not finish until it is set true.
    /// </summary>
    public bool allowSceneActivation { get; set; } = true;

    // Handlers added after completion run at once, as in Unity.
    public event Action<AsyncOperation> completed
    {
        add
        {
            if (completedRaised)
            {
                value?.Invoke(this);
            }
            else
            {
                completedHandlers += value;
            }
        }
        remove => completedHandlers -= value;
    }

    internal void Complete()
    {
        isDone = true;
        progress = 1;
        completedRaised = true;
        Action<AsyncOperation> h = completedHandlers;
        completedHandlers = null;
        h?.Invoke(this);
    }
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour owner;
    internal readonly IEnumerator root;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    internal bool atEndOfFrame;
    object waitingFor;
    double resumeAt;
    int yieldFrame;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        root = routine;
        stack.Push(routine);
    }

    internal bool Ready()
    {
        if (done || atEndOfFrame || Time.frameCount <= yieldFrame)
        {
            return false;
        }
        switch (waitingFor)
        {
            case Coroutine c:
                return c.done;
            case AsyncOperation op:
                return op.isDone;
            default:
                return Time.now + 1e-6 >= resumeAt;
        }
    }

    // Runs the routine until its next yield; nested enumerators run in place.
    internal void Advance()
    {
        atEndOfFrame = false;
        waitingFor = null;
        while (!done)
        {
            IEnumerator top = stack.Peek();
            bool moved;
            try
            {
                moved = top.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
                return;
            }
            if (done)
            {
                return;
            }
            if (!moved)
            {
                stack.Pop();
                if (stack.Count == 0)
                {
                    done = true;
                }
                continue;
            }
            object y = top.Current;
            yieldFrame = Time.frameCount;
            resumeAt = 0;
            switch (y)
            {
                case WaitForSeconds w:
                    resumeAt = Time.now + w.seconds;
                    return;
                case WaitForEndOfFrame:
                    atEndOfFrame = true;
                    return;
                case Coroutine c:
                    if (c.done)
                    {
                        continue;
                    }
                    waitingFor = c;
                    return;
                case AsyncOperation op:
                    if (op.isDone)
                    {
                        continue;
                    }
                    waitingFor = op;
                    return;
                case IEnumerator nested:
                    stack.Push(nested);
                    continue;
                default:
                    return;
            }
        }
    }
}

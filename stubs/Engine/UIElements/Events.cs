// Stand-in for UI Toolkit events (Unity UnityEngine.UIElements): callbacks per element, trickle-down then bubble-up dispatch, the event types the project handles. Written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements;

public enum TrickleDown { NoTrickleDown, TrickleDown }

public delegate void EventCallback<in TEventType>(TEventType evt);

public interface IEventHandler
{
    void SendEvent(EventBase e);
}

public abstract class EventBase : IDisposable
{
    public IEventHandler target { get; set; }
    public IEventHandler currentTarget { get; internal set; }
    public bool bubbles { get; protected set; } = true;
    public bool tricklesDown { get; protected set; } = true;
    public bool isPropagationStopped { get; private set; }
    public bool isImmediatePropagationStopped { get; private set; }

    // Stops the event from reaching further elements (the current element's other callbacks still run).
    public void StopPropagation()
    {
        isPropagationStopped = true;
    }

    public void StopImmediatePropagation()
    {
        isPropagationStopped = true;
        isImmediatePropagationStopped = true;
    }

    /// <summary>
    /// Nothing is pooled here: GetPooled builds a new event each time and Dispose does nothing.
    /// Unity takes events from a pool and returns them to it on Dispose.
    /// </summary>
    public void Dispose()
    {
    }
}

public abstract class PointerEventBase : EventBase
{
    public Vector3 position { get; set; }
    public Vector3 localPosition { get; set; }
    public int button { get; set; }
    public int pointerId { get; set; }
}

public class PointerDownEvent : PointerEventBase
{
}

public class PointerMoveEvent : PointerEventBase
{
}

public class PointerUpEvent : PointerEventBase
{
}

public class ClickEvent : PointerEventBase
{
}

public class KeyDownEvent : EventBase
{
    public KeyCode keyCode { get; set; }
    public char character { get; set; }
}

public class ChangeEvent<T> : EventBase
{
    public T previousValue { get; protected set; }
    public T newValue { get; protected set; }

    public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
    {
        return new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
    }
}

// Sent to each element of a subtree that joins or leaves a live document; does not propagate.
public class AttachToPanelEvent : EventBase
{
    public AttachToPanelEvent()
    {
        bubbles = false;
        tricklesDown = false;
    }
}

public class DetachFromPanelEvent : EventBase
{
    public DetachFromPanelEvent()
    {
        bubbles = false;
        tricklesDown = false;
    }
}

public abstract class CallbackEventHandler : IEventHandler
{
    struct Registration
    {
        public Type type;
        public Delegate callback;
        public Action<EventBase> invoke;
        public TrickleDown phase;
    }

    readonly List<Registration> callbacks = new List<Registration>();

    public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase
    {
        if (callback == null)
            throw new ArgumentNullException(nameof(callback));
        if (Find(typeof(TEventType), callback, useTrickleDown) >= 0)
            return;
        callbacks.Add(new Registration
        {
            type = typeof(TEventType),
            callback = callback,
            invoke = e => callback((TEventType)e),
            phase = useTrickleDown
        });
    }

    public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase
    {
        int i = Find(typeof(TEventType), callback, useTrickleDown);
        if (i >= 0)
            callbacks.RemoveAt(i);
    }

    int Find(Type type, Delegate callback, TrickleDown phase)
    {
        return callbacks.FindIndex(r => r.type == type && r.phase == phase && r.callback.Equals(callback));
    }

    public abstract void SendEvent(EventBase e);

    // Runs this element's callbacks of one phase; like Unity, an exception in a callback is logged, not thrown.
    internal void Invoke(EventBase e, TrickleDown phase)
    {
        e.currentTarget = this;
        foreach (var r in callbacks.ToArray())
        {
            if (e.isImmediatePropagationStopped)
                return;
            if (r.phase != phase || r.type != e.GetType())
                continue;
            try
            {
                r.invoke(e);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}

// Stand-in for UI Toolkit's element tree (Unity UnityEngine.UIElements): VisualElement, focus, panels, queries, class lists. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements;

public abstract class Focusable : CallbackEventHandler
{
    public virtual bool focusable { get; set; }
    public abstract FocusController focusController { get; }
    public abstract void Focus();
    public abstract void Blur();
}

// One focus controller serves every document. An element that is hidden, not displayed,
// disabled or detached is no longer the focused element.
public class FocusController
{
    internal static readonly FocusController shared = new FocusController();

    Focusable focused;

    internal FocusController()
    {
    }

    public Focusable focusedElement
    {
        get
        {
            if (focused is VisualElement element && !element.canHaveFocus)
                focused = null;
            return focused;
        }
    }

    internal void SetFocus(Focusable element)
    {
        focused = element;
    }
}

public interface IPanel
{
    VisualElement visualTree { get; }
    FocusController focusController { get; }
}

sealed class Panel : IPanel
{
    readonly UIDocument document;

    public Panel(UIDocument document)
    {
        this.document = document;
    }

    public VisualElement visualTree => document.rootVisualElement;
    public FocusController focusController => FocusController.shared;
}

public class VisualElement : Focusable
{
    internal static readonly Dictionary<int, VisualElement> pointerCaptures = new Dictionary<int, VisualElement>();

    readonly List<VisualElement> children = new List<VisualElement>();
    readonly List<string> classes = new List<string>();
    InlineStyle inlineStyle;

    // Set on a UIDocument's root: the tree below it is on a panel while that document is enabled.
    internal UIDocument document;

    public string name { get; set; }
    public string tooltip { get; set; }
    public object userData { get; set; }
    public PickingMode pickingMode { get; set; }
    public VisualElement parent { get; private set; }
    public InlineStyle style => inlineStyle ??= new InlineStyle();
    public ResolvedStyle resolvedStyle => new ResolvedStyle(this);
    public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();
    public Hierarchy hierarchy => new Hierarchy(this);
    public virtual VisualElement contentContainer => this;
    public bool enabledSelf { get; private set; } = true;
    public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

    public bool visible
    {
        get => resolvedStyle.visibility == Visibility.Visible;
        set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
    }

    public IPanel panel
    {
        get
        {
            var top = this;
            while (top.parent != null)
                top = top.parent;
            return top.document != null && top.document.isLive ? top.document.panel : null;
        }
    }

    public override FocusController focusController => panel?.focusController;

    // Position and size echo the resolved style; worldBound adds the ancestors' offsets. With no layout engine, an element
    // in the flow (not absolute) stands one line (20 px) lower for each displayed sibling in the flow before it, as on the screen view.
    public Rect layout
    {
        get
        {
            var r = resolvedStyle;
            return new Rect(r.left, r.top, r.width, r.height);
        }
    }

    public Rect worldBound
    {
        get
        {
            var r = layout;
            for (var p = parent; p != null; p = p.parent)
            {
                r.x += p.resolvedStyle.left;
                r.y += p.resolvedStyle.top;
            }
            for (var e = this; e.parent != null; e = e.parent)
            {
                if (e.resolvedStyle.position != Position.Absolute)
                    r.y += 20f * e.parent.children.TakeWhile(c => c != e).Count(c => c.resolvedStyle.display != DisplayStyle.None && c.resolvedStyle.position != Position.Absolute);
            }
            return r;
        }
    }

    // --- children (through contentContainer, as in Unity) ---

    public int childCount => contentContainer == this ? children.Count : contentContainer.childCount;

    public VisualElement this[int index] => contentContainer == this ? children[index] : contentContainer[index];

    public IEnumerable<VisualElement> Children() => contentContainer == this ? children.ToArray() : contentContainer.Children();

    public void Add(VisualElement child) => Insert(childCount, child);

    public void Insert(int index, VisualElement child)
    {
        if (contentContainer == this)
            InsertPhysical(index, child);
        else
            contentContainer.Insert(index, child);
    }

    public void Remove(VisualElement child)
    {
        if (contentContainer == this)
            RemovePhysical(child);
        else
            contentContainer.Remove(child);
    }

    public void RemoveAt(int index) => Remove(this[index]);

    public int IndexOf(VisualElement child) => contentContainer == this ? children.IndexOf(child) : contentContainer.IndexOf(child);

    public void Clear()
    {
        if (contentContainer != this)
        {
            contentContainer.Clear();
            return;
        }
        foreach (var child in children.ToArray())
            RemovePhysical(child);
    }

    public bool Contains(VisualElement child)
    {
        for (var p = child; p != null; p = p.parent)
        {
            if (p == this)
                return true;
        }
        return false;
    }

    public void RemoveFromHierarchy() => parent?.RemovePhysical(this);

    public void BringToFront()
    {
        if (parent == null)
            return;
        parent.children.Remove(this);
        parent.children.Add(this);
    }

    public void SendToBack()
    {
        if (parent == null)
            return;
        parent.children.Remove(this);
        parent.children.Insert(0, this);
    }

    internal List<VisualElement> physicalChildren => children;

    internal void InsertPhysical(int index, VisualElement child)
    {
        if (child == null)
            throw new ArgumentNullException(nameof(child));
        if (child.Contains(this))
            throw new ArgumentException("Cannot add an element to itself or to one of its children.");
        bool wasOnPanel = child.panel != null;
        if (child.parent != null)
        {
            if (child.parent == this && children.IndexOf(child) < index)
                index--;
            child.parent.children.Remove(child);
        }
        child.parent = this;
        children.Insert(Math.Clamp(index, 0, children.Count), child);
        if (!wasOnPanel && child.panel != null)
            child.SendPanelEvents(true);
        else if (wasOnPanel && child.panel == null)
            child.SendPanelEvents(false);
    }

    internal void RemovePhysical(VisualElement child)
    {
        if (child == null || child.parent != this)
            throw new ArgumentException("This VisualElement is not my child.");
        bool wasOnPanel = child.panel != null;
        children.Remove(child);
        child.parent = null;
        if (wasOnPanel)
            child.SendPanelEvents(false);
    }

    internal void SendPanelEvents(bool attached)
    {
        foreach (var e in DepthFirst())
            e.SendEvent(attached ? new AttachToPanelEvent() : new DetachFromPanelEvent());
    }

    // --- queries (the element itself included, depth first) ---

    internal IEnumerable<VisualElement> DepthFirst()
    {
        var stack = new Stack<VisualElement>();
        stack.Push(this);
        while (stack.Count > 0)
        {
            var e = stack.Pop();
            yield return e;
            for (int i = e.children.Count - 1; i >= 0; i--)
                stack.Push(e.children[i]);
        }
    }

    public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);

    public T Q<T>(string name = null, string className = null) where T : VisualElement
    {
        foreach (var e in DepthFirst())
        {
            if (e is T t && e.Matches(name, className))
                return t;
        }
        return null;
    }

    public List<VisualElement> Query(string name = null, string className = null) => Query<VisualElement>(name, className);

    public List<T> Query<T>(string name = null, string className = null) where T : VisualElement
    {
        var found = new List<T>();
        foreach (var e in DepthFirst())
        {
            if (e is T t && e.Matches(name, className))
                found.Add(t);
        }
        return found;
    }

    bool Matches(string name, string className)
    {
        return (name == null || this.name == name) && (className == null || ClassListContains(className));
    }

    // --- class list ---

    public void AddToClassList(string className)
    {
        if (!string.IsNullOrEmpty(className) && !classes.Contains(className))
            classes.Add(className);
    }

    public void RemoveFromClassList(string className) => classes.Remove(className);

    public void EnableInClassList(string className, bool enable)
    {
        if (enable)
            AddToClassList(className);
        else
            RemoveFromClassList(className);
    }

    public void ToggleInClassList(string className) => EnableInClassList(className, !ClassListContains(className));

    public bool ClassListContains(string className) => classes.Contains(className);

    public IEnumerable<string> GetClasses() => classes.ToArray();

    public void SetEnabled(bool value) => enabledSelf = value;

    // --- focus ---

    // Displayed and visible up to its document's root.
    internal bool isShown
    {
        get
        {
            for (var e = this; e != null; e = e.parent)
            {
                var r = e.resolvedStyle;
                if (r.display == DisplayStyle.None || r.visibility == Visibility.Hidden)
                    return false;
            }
            return true;
        }
    }

    internal bool canHaveFocus => focusable && panel != null && enabledInHierarchy && isShown;

    /// <summary>
    /// Focus only records the element in the shared controller, and Blur only clears it. No focus
    /// or blur events are sent, whereas Unity dispatches FocusOutEvent, BlurEvent, FocusInEvent and
    /// FocusEvent.
    /// </summary>
    public override void Focus()
    {
        if (canHaveFocus)
            FocusController.shared.SetFocus(this);
    }

    public override void Blur()
    {
        if (FocusController.shared.focusedElement == this)
            FocusController.shared.SetFocus(null);
    }

    // --- events ---

    // Trickle down from the root to the target's parent, the target's own callbacks, then bubble up.
    public override void SendEvent(EventBase e)
    {
        e.target = this;
        var path = new List<VisualElement>();
        for (var p = parent; p != null; p = p.parent)
            path.Add(p);
        if (e.tricklesDown)
        {
            for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
                path[i].Invoke(e, TrickleDown.TrickleDown);
        }
        if (e.isPropagationStopped)
            return;
        Invoke(e, TrickleDown.TrickleDown);
        Invoke(e, TrickleDown.NoTrickleDown);
        if (e.bubbles)
        {
            for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
                path[i].Invoke(e, TrickleDown.NoTrickleDown);
        }
        if (!e.isPropagationStopped)
            ExecuteDefaultAction(e);
    }

    // What the element itself does with an event that reached it unstopped (a text input types).
    internal virtual void ExecuteDefaultAction(EventBase e)
    {
    }

    /// <summary>
    /// Capture is only recorded in a static map keyed by pointer id, so a later capture of the same
    /// id replaces the earlier one. No PointerCaptureEvent or PointerCaptureOutEvent is sent,
    /// whereas Unity sends these.
    /// </summary>
    public void CapturePointer(int pointerId) => pointerCaptures[pointerId] = this;

    public void ReleasePointer(int pointerId)
    {
        if (HasPointerCapture(pointerId))
            pointerCaptures.Remove(pointerId);
    }

    public bool HasPointerCapture(int pointerId) => pointerCaptures.TryGetValue(pointerId, out var e) && e == this;

    // The text the host's screen dump shows for this element.
    internal virtual string shownText => null;

    public struct Hierarchy
    {
        readonly VisualElement owner;

        internal Hierarchy(VisualElement owner)
        {
            this.owner = owner;
        }

        public VisualElement parent => owner.parent;
        public int childCount => owner.children.Count;
        public VisualElement this[int index] => owner.children[index];
        public void Add(VisualElement child) => owner.InsertPhysical(owner.children.Count, child);
        public void Insert(int index, VisualElement child) => owner.InsertPhysical(index, child);
        public void Remove(VisualElement child) => owner.RemovePhysical(child);
        public void RemoveAt(int index) => owner.RemovePhysical(owner.children[index]);
        public int IndexOf(VisualElement child) => owner.children.IndexOf(child);
        public IEnumerable<VisualElement> Children() => owner.children.ToArray();
    }
}

public class VisualElementStyleSheetSet
{
    readonly List<StyleSheet> sheets = new List<StyleSheet>();

    public int count => sheets.Count;

    // A missing sheet is warned about rather than thrown (Unity throws on null).
    public void Add(StyleSheet styleSheet)
    {
        if (styleSheet == null)
        {
            Debug.LogWarning("styleSheets.Add: the style sheet is null (missing .uss resource?)");
            return;
        }
        if (!sheets.Contains(styleSheet))
            sheets.Add(styleSheet);
    }

    public bool Remove(StyleSheet styleSheet) => sheets.Remove(styleSheet);
    public bool Contains(StyleSheet styleSheet) => sheets.Contains(styleSheet);
    public void Clear() => sheets.Clear();
}

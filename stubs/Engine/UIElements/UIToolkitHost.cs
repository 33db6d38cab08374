// Stand-in for what Unity's UI Toolkit runtime does for a person at the screen (Unity UnityEngine.UIElements): keys to the focused element, typing, clicking, filling in, a text view of the screen; host-facing. Written from the project's callers.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements;

public static class UIToolkitHost
{
    // The enabled documents, back to front (sortingOrder).
    public static IEnumerable<UIDocument> Documents => UIDocument.liveDocuments;

    public static Focusable FocusedElement => FocusController.shared.focusedElement;

    // A KeyDownEvent to the focused element (trickles down, bubbles up); a focused text input types the character.
    public static void SendKeyDown(KeyCode keyCode, char character = '\0')
    {
        if (FocusedElement is VisualElement focused)
            focused.SendEvent(new KeyDownEvent { keyCode = keyCode, character = character });
    }

    // Types into the focused text field, one key at a time. When the focused element is not a field
    // but holds one (a window with an input), the first shown field in it is clicked into first.
    public static void TypeText(string text)
    {
        if (FocusedElement is not VisualElement focused)
            return;
        if (FieldOf(focused) == null)
        {
            var inner = focused.DepthFirst().FirstOrDefault(e => FieldOf(e) != null && e.isShown && e.enabledInHierarchy);
            if (inner == null)
                return;
            inner.Focus();
        }
        foreach (char c in text)
            SendKeyDown(KeyCode.None, c);
    }

    // Clicks the front-most shown Button named so or showing that text (failing that, any shown element
    // named so or showing that text): pointer down, pointer up, the button's clicked, then a ClickEvent.
    // A press that removed its element ends there. Focus does not move. False when nothing matches or it is disabled.
    public static bool Click(string nameOrText)
    {
        var shown = ShownElements().Where(e => e.pickingMode == PickingMode.Position && (e.name == nameOrText || e.shownText == nameOrText)).ToList();
        var target = shown.OfType<Button>().LastOrDefault() ?? shown.LastOrDefault();
        if (target == null || !target.enabledInHierarchy)
            return false;
        var bound = target.worldBound;
        var position = new Vector3(bound.x + bound.width / 2f, bound.y + bound.height / 2f, 0f);
        target.SendEvent(new PointerDownEvent { position = position });
        if (target.panel == null)
            return true;
        target.SendEvent(new PointerUpEvent { position = position });
        if (target is Button button)
            button.RaiseClicked();
        target.SendEvent(new ClickEvent { position = position });
        return true;
    }

    // Drags with the left button from the front-most shown element named so or showing that text and releases it
    // over another such element, or over the screen when none is named: pointer down at the centre of the first,
    // pointer move and up at the centre of the other; move and up go to the element holding the pointer capture, if any.
    public static bool Drag(string from, string to)
    {
        var source = ShownElements().LastOrDefault(e => e.name == from || e.shownText == from);
        var target = to == null ? source?.panel?.visualTree : ShownElements().LastOrDefault(e => e.name == to || e.shownText == to);
        if (source == null || target == null)
            return false;
        source.SendEvent(new PointerDownEvent { position = source.worldBound.center });
        var end = target.worldBound.center;
        (VisualElement.pointerCaptures.GetValueOrDefault(0) ?? target).SendEvent(new PointerMoveEvent { position = end });
        (VisualElement.pointerCaptures.GetValueOrDefault(0) ?? target).SendEvent(new PointerUpEvent { position = end });
        return true;
    }

    // Sets the value of the shown TextField or IntegerField of that name (raising ChangeEvent).
    public static bool Fill(string name, string text)
    {
        var field = ShownElements().LastOrDefault(e => e.name == name && FieldOf(e) == e && e.enabledInHierarchy);
        return field switch
        {
            TextField t => t.SetValueFromText(text),
            IntegerField i => i.SetValueFromText(text),
            _ => false
        };
    }

    // One line per shown element that has a name or a text: "name: text", indented two spaces per depth.
    public static string Dump()
    {
        var sb = new StringBuilder();
        foreach (var document in Documents)
            DumpElement(sb, document.rootVisualElement, -1);
        return sb.ToString();
    }

    static void DumpElement(StringBuilder sb, VisualElement e, int depth)
    {
        var r = e.resolvedStyle;
        if (r.display == DisplayStyle.None || r.visibility == Visibility.Hidden)
            return;
        string name = e.name != null && e.name.StartsWith("unity-") ? null : e.name;
        string text = e.shownText?.Replace("\n", "\\n");
        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(text))
        {
            sb.Append(' ', 2 * System.Math.Max(depth, 0)).Append(name);
            if (!string.IsNullOrEmpty(text))
                sb.Append(": ").Append(text);
            if (r.position == Position.Absolute)
                sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " at ({0:0}, {1:0}), {2:0}x{3:0}", r.left, r.top, r.width, r.height));
            sb.Append('\n');
        }
        foreach (var child in e.physicalChildren.ToArray())
            DumpElement(sb, child, depth + 1);
    }

    static IEnumerable<VisualElement> ShownElements()
    {
        return Documents.SelectMany(d => d.rootVisualElement.DepthFirst()).Where(e => e.isShown);
    }

    // The text or integer field an element belongs to (the field itself or its inner text input).
    static VisualElement FieldOf(VisualElement e)
    {
        for (; e != null; e = e.parent)
        {
            if (e is TextField || e is IntegerField)
                return e;
            if (e.name != TextField.textInputUssName)
                return null;
        }
        return null;
    }
}

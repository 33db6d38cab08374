// Stand-in for UI Toolkit controls (Unity UnityEngine.UIElements): Label, Button, Image, ScrollView, TextField, IntegerField. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements;

public class TemplateContainer : VisualElement
{
}

public class TextElement : VisualElement
{
    static readonly Regex richTextTag = new Regex("</?(b|i|u|s|color|size|alpha|mark|sub|sup|font|style)(=[^>]*)?>", RegexOptions.IgnoreCase);

    public virtual string text { get; set; } = "";
    public bool enableRichText { get; set; } = true;

    internal override string shownText => enableRichText && text != null ? richTextTag.Replace(text, "") : text;
}

public class Label : TextElement
{
    public Label()
    {
    }

    public Label(string text)
    {
        this.text = text;
    }
}

public class Button : TextElement
{
    public event Action clicked;

    public Button()
    {
        focusable = true;
    }

    public Button(Action clickEvent) : this()
    {
        clicked += clickEvent;
    }

    // What a completed press does; like other UI callbacks an exception is logged.
    internal void RaiseClicked()
    {
        try
        {
            clicked?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}

public class Image : VisualElement
{
    public Sprite sprite { get; set; }

    // The screen shows an image by its sprite's name.
    internal override string shownText => sprite?.name;
}

public class ScrollView : VisualElement
{
    readonly VisualElement content;

    public ScrollView()
    {
        content = new VisualElement { name = "unity-content-container" };
        hierarchy.Add(content);
    }

    public override VisualElement contentContainer => content;

    // Nothing scrolls here: there is no layout.
    public void ScrollTo(VisualElement child)
    {
    }
}

public interface INotifyValueChanged<T>
{
    T value { get; set; }
    void SetValueWithoutNotify(T newValue);
}

public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
{
    TValueType currentValue;

    public virtual TValueType value
    {
        get => currentValue;
        // The ChangeEvent is sent even when the field is on no panel. Unity's BaseField then only
        // sets the value and sends no event.
        set
        {
            if (EqualityComparer<TValueType>.Default.Equals(currentValue, value))
                return;
            var previous = currentValue;
            SetValueWithoutNotify(value);
            SendEvent(ChangeEvent<TValueType>.GetPooled(previous, currentValue));
        }
    }

    public virtual void SetValueWithoutNotify(TValueType newValue)
    {
        currentValue = newValue;
    }
}

// A field edited as text: its inner text input (named textInputUssName) takes the focus and the typing.
public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
{
    public static readonly string textInputUssName = "unity-text-input";

    readonly TextInput textInput;

    public bool isPasswordField { get; set; }
    public char maskChar { get; set; } = '*';
    public int maxLength { get; set; } = -1;
    public bool isReadOnly { get; set; }

    protected TextInputBaseField()
    {
        focusable = true;
        textInput = new TextInput(this) { name = textInputUssName };
        hierarchy.Add(textInput);
    }

    public string text => ValueToString(value);

    public override void Focus() => textInput.Focus();

    protected abstract string ValueToString(TValueType v);

    protected abstract bool TryParse(string text, out TValueType v);

    // Sets the value from text, as filling the field in would; false when the text is no valid value.
    internal bool SetValueFromText(string newText)
    {
        if (!TryParse(newText, out var v))
            return false;
        value = v;
        return true;
    }

    internal override string shownText => isPasswordField ? new string(maskChar, text.Length) : text;

    /// <summary>
    /// Typing only appends at the end, and Backspace only drops the last character. There is no
    /// caret, selection or Delete key here, unlike Unity's text input.
    /// </summary>
    void Type(KeyDownEvent e)
    {
        if (isReadOnly || !enabledInHierarchy)
            return;
        string current = text;
        if (e.keyCode == KeyCode.Backspace || e.character == '\b')
        {
            if (current.Length > 0)
                SetValueFromText(current.Substring(0, current.Length - 1));
            return;
        }
        if (e.character == '\0' || char.IsControl(e.character))
            return;
        if (maxLength >= 0 && current.Length >= maxLength)
            return;
        SetValueFromText(current + e.character);
    }

    sealed class TextInput : VisualElement
    {
        readonly TextInputBaseField<TValueType> field;

        public TextInput(TextInputBaseField<TValueType> field)
        {
            this.field = field;
            focusable = true;
        }

        internal override void ExecuteDefaultAction(EventBase e)
        {
            if (e is KeyDownEvent key)
                field.Type(key);
        }
    }
}

public class TextField : TextInputBaseField<string>
{
    public TextField()
    {
        SetValueWithoutNotify("");
    }

    protected override string ValueToString(string v) => v ?? "";

    protected override bool TryParse(string text, out string v)
    {
        v = text ?? "";
        return true;
    }
}

public class IntegerField : TextInputBaseField<int>
{
    protected override string ValueToString(int v) => v.ToString(CultureInfo.InvariantCulture);

    protected override bool TryParse(string text, out int v)
    {
        if (string.IsNullOrEmpty(text))
        {
            v = 0;
            return true;
        }
        return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
    }
}

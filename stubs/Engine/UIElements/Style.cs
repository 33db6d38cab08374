// Stand-in for UI Toolkit styles (Unity UnityEngine.UIElements): inline style values, and a resolved style that echoes them (no layout engine). Written from the project's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements;

public enum StyleKeyword { Undefined, Null, Auto, None, Initial }

public enum LengthUnit { Pixel, Percent }

public enum DisplayStyle { Flex, None }

public enum Visibility { Visible, Hidden }

public enum Position { Relative, Absolute }

public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }

public enum PickingMode { Position, Ignore }

public struct Length
{
    public float value;
    public LengthUnit unit;

    public Length(float value, LengthUnit unit = LengthUnit.Pixel)
    {
        this.value = value;
        this.unit = unit;
    }

    public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

    public static implicit operator Length(float value) => new Length(value);
}

// A style value: keyword Undefined means "value is set"; an unset inline style reads as keyword Null.
public struct StyleLength
{
    public Length value;
    public StyleKeyword keyword;

    public StyleLength(float v) : this(new Length(v)) { }

    public StyleLength(Length v)
    {
        value = v;
        keyword = StyleKeyword.Undefined;
    }

    public StyleLength(StyleKeyword keyword)
    {
        value = default;
        this.keyword = keyword;
    }

    public static implicit operator StyleLength(float v) => new StyleLength(v);
    public static implicit operator StyleLength(Length v) => new StyleLength(v);
    public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
}

public struct StyleFloat
{
    public float value;
    public StyleKeyword keyword;

    public StyleFloat(float v)
    {
        value = v;
        keyword = StyleKeyword.Undefined;
    }

    public StyleFloat(StyleKeyword keyword)
    {
        value = 0f;
        this.keyword = keyword;
    }

    public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    public static implicit operator StyleFloat(StyleKeyword k) => new StyleFloat(k);
}

public struct StyleColor
{
    public Color value;
    public StyleKeyword keyword;

    public StyleColor(Color v)
    {
        value = v;
        keyword = StyleKeyword.Undefined;
    }

    public StyleColor(StyleKeyword keyword)
    {
        value = default;
        this.keyword = keyword;
    }

    public static implicit operator StyleColor(Color v) => new StyleColor(v);
    public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
}

public struct StyleEnum<T> where T : struct, System.IConvertible
{
    public T value;
    public StyleKeyword keyword;

    public StyleEnum(T v)
    {
        value = v;
        keyword = StyleKeyword.Undefined;
    }

    public StyleEnum(StyleKeyword keyword)
    {
        value = default;
        this.keyword = keyword;
    }

    public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
    public static implicit operator StyleEnum<T>(StyleKeyword k) => new StyleEnum<T>(k);

    public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.keyword == b.keyword && EqualityComparer<T>.Default.Equals(a.value, b.value);
    public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !(a == b);

    public override bool Equals(object obj) => obj is StyleEnum<T> other && this == other;
    public override int GetHashCode() => value.GetHashCode() * 7 + (int)keyword;
    public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
}

public struct Background
{
    public Sprite sprite;
    public Texture2D texture;

    public static Background FromSprite(Sprite s) => new Background { sprite = s };
    public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
}

public struct StyleBackground
{
    public Background value;
    public StyleKeyword keyword;

    public StyleBackground(Background v)
    {
        value = v;
        keyword = StyleKeyword.Undefined;
    }

    public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }

    public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }

    public StyleBackground(StyleKeyword keyword)
    {
        value = default;
        this.keyword = keyword;
    }

    public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
    public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground(k);
}

// What VisualElement.style returns (IStyle in Unity): only the properties the project sets.
public sealed class InlineStyle
{
    readonly Dictionary<string, object> values = new Dictionary<string, object>();

    void Set(object v, [CallerMemberName] string key = null) => values[key] = v;
    StyleLength L([CallerMemberName] string key = null) => values.TryGetValue(key, out var v) ? (StyleLength)v : StyleKeyword.Null;
    StyleFloat F([CallerMemberName] string key = null) => values.TryGetValue(key, out var v) ? (StyleFloat)v : StyleKeyword.Null;
    StyleColor C([CallerMemberName] string key = null) => values.TryGetValue(key, out var v) ? (StyleColor)v : StyleKeyword.Null;
    StyleEnum<T> E<T>([CallerMemberName] string key = null) where T : struct, System.IConvertible => values.TryGetValue(key, out var v) ? (StyleEnum<T>)v : StyleKeyword.Null;

    public StyleEnum<DisplayStyle> display { get => E<DisplayStyle>(); set => Set(value); }
    public StyleEnum<Visibility> visibility { get => E<Visibility>(); set => Set(value); }
    public StyleEnum<Position> position { get => E<Position>(); set => Set(value); }
    public StyleEnum<FlexDirection> flexDirection { get => E<FlexDirection>(); set => Set(value); }
    public StyleFloat opacity { get => F(); set => Set(value); }
    public StyleLength left { get => L(); set => Set(value); }
    public StyleLength top { get => L(); set => Set(value); }
    public StyleLength right { get => L(); set => Set(value); }
    public StyleLength bottom { get => L(); set => Set(value); }
    public StyleLength width { get => L(); set => Set(value); }
    public StyleLength height { get => L(); set => Set(value); }
    public StyleLength minWidth { get => L(); set => Set(value); }
    public StyleLength minHeight { get => L(); set => Set(value); }
    public StyleLength borderTopLeftRadius { get => L(); set => Set(value); }
    public StyleLength borderTopRightRadius { get => L(); set => Set(value); }
    public StyleLength borderBottomLeftRadius { get => L(); set => Set(value); }
    public StyleLength borderBottomRightRadius { get => L(); set => Set(value); }
    public StyleColor backgroundColor { get => C(); set => Set(value); }
    public StyleColor color { get => C(); set => Set(value); }

    public StyleBackground backgroundImage
    {
        get => values.TryGetValue(nameof(backgroundImage), out var v) ? (StyleBackground)v : StyleKeyword.Null;
        set => Set(value);
    }
}

// What VisualElement.resolvedStyle returns (IResolvedStyle in Unity): the inline values, or the defaults;
// percentages of the parent's resolved size; an unset width/height is 0 (the screen size for a root).
public sealed class ResolvedStyle
{
    readonly VisualElement element;

    internal ResolvedStyle(VisualElement element)
    {
        this.element = element;
    }

    InlineStyle s => element.style;

    static T Or<T>(StyleEnum<T> v, T fallback) where T : struct, System.IConvertible => v.keyword == StyleKeyword.Undefined ? v.value : fallback;

    float Resolve(StyleLength v, bool horizontal, float fallback)
    {
        // Any keyword gives the fallback, Auto and Initial included, so a width or height set to
        // Auto reads 0 under a parent; Unity would size such an element by layout.
        if (v.keyword != StyleKeyword.Undefined)
            return fallback;
        if (v.value.unit == LengthUnit.Pixel)
            return v.value.value;
        float basis = element.parent != null
            ? (horizontal ? element.parent.resolvedStyle.width : element.parent.resolvedStyle.height)
            : (horizontal ? Screen.width : Screen.height);
        return basis * v.value.value / 100f;
    }

    /// <summary>
    /// Only the inline style is read here: rules from attached style sheets and class selectors
    /// never change these values, unlike Unity, where resolved values include the matching USS
    /// rules.
    /// </summary>
    public DisplayStyle display => Or(s.display, DisplayStyle.Flex);
    public Visibility visibility => Or(s.visibility, Visibility.Visible);
    public Position position => Or(s.position, Position.Relative);
    public FlexDirection flexDirection => Or(s.flexDirection, FlexDirection.Column);
    public float opacity => s.opacity.keyword == StyleKeyword.Undefined ? s.opacity.value : 1f;
    public float left => Resolve(s.left, true, 0f);
    public float top => Resolve(s.top, false, 0f);
    public float right => Resolve(s.right, true, 0f);
    public float bottom => Resolve(s.bottom, false, 0f);
    public float width => Resolve(s.width, true, element.parent == null ? Screen.width : 0f);
    public float height => Resolve(s.height, false, element.parent == null ? Screen.height : 0f);
    public StyleFloat minWidth => Resolve(s.minWidth, true, 0f);
    public StyleFloat minHeight => Resolve(s.minHeight, false, 0f);
    public Color backgroundColor => s.backgroundColor.keyword == StyleKeyword.Undefined ? s.backgroundColor.value : default;
    public Background backgroundImage => s.backgroundImage.value;
}

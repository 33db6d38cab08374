// Stand-in for UI Toolkit documents and assets (Unity UnityEngine.UIElements): UIDocument, VisualTreeAsset read from .uxml, StyleSheet placeholders, [UxmlElement]. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements;

[AttributeUsage(AttributeTargets.Class)]
public sealed class UxmlElementAttribute : Attribute
{
}

// The component that shows a UI: its root is on a panel (live) while the component is enabled.
public class UIDocument : MonoBehaviour
{
    static readonly List<UIDocument> all = new List<UIDocument>();

    public float sortingOrder;

    [SerializeField] VisualTreeAsset sourceAsset;

    [NonSerialized] VisualElement root;
    [NonSerialized] Panel documentPanel;
    [NonSerialized] bool live;

    // Setting another asset on a built document rebuilds its content, as in Unity.
    public VisualTreeAsset visualTreeAsset
    {
        get => sourceAsset;
        set
        {
            sourceAsset = value;
            if (root == null)
                return;
            root.Clear();
            if (value != null)
                value.CloneTree(root);
        }
    }

    public VisualElement rootVisualElement
    {
        get
        {
            if (root == null)
            {
                root = new TemplateContainer { document = this };
                if (sourceAsset != null)
                    sourceAsset.CloneTree(root);
            }
            return root;
        }
    }

    internal IPanel panel => documentPanel ??= new Panel(this);

    internal bool isLive => live && this != null;

    internal static IEnumerable<UIDocument> liveDocuments
    {
        get
        {
            all.RemoveAll(d => d == null);
            return all.Where(d => d.isLive).OrderBy(d => d.sortingOrder).ToArray();
        }
    }

    /// <summary>
    /// A tree built earlier is kept and only gets attach events again. Unity rebuilds the
    /// document's tree from its asset each time the component is enabled, so changes made to the
    /// old tree are lost there.
    /// </summary>
    void OnEnable()
    {
        if (!all.Contains(this))
            all.Add(this);
        live = true;
        root?.SendPanelEvents(true);
    }

    void OnDisable()
    {
        if (!live)
            return;
        root?.SendPanelEvents(false);
        live = false;
    }

    void OnDestroy()
    {
        all.Remove(this);
        live = false;
    }
}

public class StyleSheet : ScriptableObject
{
    // Called by Resources for a "<path>.uss" file; the sheet's rules are not read (no styling here).
    public static Object LoadFromFile(string fullPath)
    {
        var sheet = CreateInstance<StyleSheet>();
        sheet.name = Path.GetFileNameWithoutExtension(fullPath);
        return sheet;
    }
}

// A .uxml file: each tag becomes the element type of that name (built-in, or a project class marked
// [UxmlElement], by simple or full name), with name, class, style and the built-in controls' attributes.
public class VisualTreeAsset : ScriptableObject
{
    static readonly Dictionary<string, Type> projectTypes = new Dictionary<string, Type>();
    static int scannedAssemblies;

    XElement uxml;
    string sourcePath;

    // Called by Resources for a "<path>.uxml" file.
    public static Object LoadFromFile(string fullPath)
    {
        var asset = CreateInstance<VisualTreeAsset>();
        asset.name = Path.GetFileNameWithoutExtension(fullPath);
        asset.sourcePath = fullPath;
        asset.uxml = XDocument.Load(fullPath).Root;
        return asset;
    }

    public TemplateContainer Instantiate()
    {
        var container = new TemplateContainer();
        CloneTree(container);
        return container;
    }

    public void CloneTree(VisualElement target)
    {
        if (uxml == null)
            return;
        foreach (var x in uxml.Elements())
        {
            var e = Build(x);
            if (e != null)
                target.Add(e);
        }
    }

    VisualElement Build(XElement x)
    {
        string tag = x.Name.LocalName;
        // Style and Template tags are dropped here, so the style sheets and templates they name
        // have no effect, unlike in Unity.
        if (tag == "Style" || tag == "Template")
            return null;
        var type = ResolveType(x.Name);
        if (type == null)
        {
            Debug.LogWarning($"{sourcePath}: no element type for <{tag}>, skipped with its children");
            return null;
        }
        var element = (VisualElement)Activator.CreateInstance(type);
        foreach (var a in x.Attributes())
        {
            if (!a.IsNamespaceDeclaration)
                ApplyAttribute(element, a.Name.LocalName, a.Value);
        }
        foreach (var child in x.Elements())
        {
            var c = Build(child);
            if (c != null)
                element.Add(c);
        }
        return element;
    }

    static Type ResolveType(XName name)
    {
        string local = name.LocalName;
        string ns = name.NamespaceName;
        if (ns == "" || ns == "UnityEngine.UIElements")
        {
            var builtIn = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + local);
            if (builtIn != null && builtIn.IsPublic && typeof(VisualElement).IsAssignableFrom(builtIn))
                return builtIn;
        }
        string full = ns == "" || ns == "UnityEngine.UIElements" ? local : ns + "." + local;
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        if (!projectTypes.ContainsKey(full) && assemblies.Length != scannedAssemblies)
        {
            scannedAssemblies = assemblies.Length;
            foreach (var type in assemblies.SelectMany(LoadableTypes))
            {
                if (type.IsDefined(typeof(UxmlElementAttribute), false) && typeof(VisualElement).IsAssignableFrom(type))
                {
                    projectTypes[type.FullName] = type;
                    projectTypes.TryAdd(type.Name, type);
                }
            }
        }
        return projectTypes.TryGetValue(full, out var found) ? found : null;
    }

    static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null);
        }
    }

    // name, class and style on every element; other attributes set a public property of a built-in
    // element (kebab-case to camelCase: text, value, tooltip, focusable, max-length, picking-mode...).
    static void ApplyAttribute(VisualElement element, string attribute, string value)
    {
        switch (attribute)
        {
            case "name":
                element.name = value;
                return;
            case "class":
                foreach (var c in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    element.AddToClassList(c);
                return;
            case "style":
                ApplyInlineStyle(element.style, value);
                return;
            case "enabled":
                element.SetEnabled(bool.Parse(value));
                return;
            case "password":
                attribute = "isPasswordField";
                break;
            case "readonly":
                attribute = "isReadOnly";
                break;
        }
        var property = element.GetType().GetProperty(attribute.Replace("-", ""), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (property == null || !property.CanWrite || property.DeclaringType.Assembly != typeof(VisualElement).Assembly)
            return;
        var t = property.PropertyType;
        object converted = t.IsEnum
            ? Enum.Parse(t, value, true)
            : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        property.SetValue(element, converted);
    }

    /// <summary>
    /// Only the thirteen properties in the switch below are read, and any other declaration is
    /// skipped without a message. Unity applies every USS property it supports.
    /// </summary>
    static void ApplyInlineStyle(InlineStyle style, string css)
    {
        foreach (var declaration in css.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            int colon = declaration.IndexOf(':');
            if (colon < 0)
                continue;
            string key = declaration.Substring(0, colon).Trim();
            string v = declaration.Substring(colon + 1).Trim();
            switch (key)
            {
                case "display": style.display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                case "visibility": style.visibility = v == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                case "position": style.position = v == "absolute" ? Position.Absolute : Position.Relative; break;
                case "flex-direction": style.flexDirection = Enum.Parse<FlexDirection>(v.Replace("-", ""), true); break;
                case "opacity": style.opacity = float.Parse(v, CultureInfo.InvariantCulture); break;
                case "left": style.left = ParseLength(v); break;
                case "top": style.top = ParseLength(v); break;
                case "right": style.right = ParseLength(v); break;
                case "bottom": style.bottom = ParseLength(v); break;
                case "width": style.width = ParseLength(v); break;
                case "height": style.height = ParseLength(v); break;
                case "min-width": style.minWidth = ParseLength(v); break;
                case "min-height": style.minHeight = ParseLength(v); break;
            }
        }
    }

    static StyleLength ParseLength(string v)
    {
        if (v == "auto")
            return StyleKeyword.Auto;
        if (v.EndsWith("%"))
            return new Length(float.Parse(v.TrimEnd('%'), CultureInfo.InvariantCulture), LengthUnit.Percent);
        return float.Parse(v.Replace("px", ""), CultureInfo.InvariantCulture);
    }
}

// Stand-in for Unity asset types (Unity): ScriptableObject, Sprite, Texture2D, AudioClip, TextAsset as plain in-memory objects. Written from the project's callers.
using System;

namespace UnityEngine;

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    public static ScriptableObject CreateInstance(Type type)
    {
        var so = (ScriptableObject)Activator.CreateInstance(type, true);
        so.name = "";
        Messages.CallAsset(so, "Awake");
        Messages.CallAsset(so, "OnEnable");
        return so;
    }
}

public class Texture
{
}

public class Texture2D : Object
{
    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    public int width { get; }
    public int height { get; }
}

// A blank placeholder image: 1x1 world units at 100 pixels per unit.
public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
    public Vector2 pivot => rect.size / 2;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
        new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };

    internal static Sprite Placeholder(string name)
    {
        Sprite s = Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        s.name = name;
        s.texture.name = name;
        return s;
    }
}

// Silent clip: a name and a length.
public sealed class AudioClip : Object
{
    public float length { get; internal set; } = 1;
}

public class TextAsset : Object
{
    public TextAsset(string text) => this.text = text ?? "";

    public string text { get; }
    public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
}

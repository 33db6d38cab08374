using UnityEngine;

/// <summary>
/// A piece of a chat line: its text and an optional color.
/// </summary>
public struct ChatPiece
{
    public string Text;

    public Color? Color;

    public ChatPiece(string text, Color? color)
    {
        Text = text;
        Color = color;
    }
}

using System;
using UnityEngine.UIElements;

/// <summary>
/// A chat line shown in the chat, with the time it was added.
/// </summary>
public class ChatMessageLabel
{
    public DateTime Timestamp { get; }

    public Label Label { get; }

    public ChatMessageLabel(DateTime timestamp, Label label)
    {
        Timestamp = timestamp;
        Label = label;
    }
}

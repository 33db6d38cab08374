/*
 * Chat panel bound to a UI Toolkit tree. The ChatOpen input shows a text field, Enter sends the
 * trimmed text to the server through the local player's ChatMessaging, and incoming lines are
 * appended as rich-text labels. Sent messages go into a bounded history that the arrow keys cycle
 * through while typing. A coroutine started in Bind marks older lines with a stale class while the
 * chat is closed. ToggleChat drives the active class that both this check and the scroll view's
 * styling depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UI;
using UI.Controls;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class ChatUI : UIGroupBindable
{
    private ScrollView chatScrollView;
    private TextField chatInput;

    public static ChatUI Instance;

    private InputAction chatAction;
    /// <summary>
    /// Index into chatHistory's oldest-first array; it is reset to 0 each time the input opens.
    /// </summary>
    private int chatHistoryIndex = 0;
    private const int MESSAGE_STALE_SECONDS_MIN = 5;
    private const int MESSAGE_STALE_SECONDS_MAX = 30;
    private const float MESSAGE_STALE_SECONDS_PER_CHARACTER = 0.3f;
    private readonly Queue<string> chatHistory = new();
    private readonly List<ChatMessageLabel> chatLabels = new();

    public ChatUI()
    {
        // The most recently constructed instance becomes the global one.
        Instance = this;
    }

    public override void Bind(VisualElement root)
    {
        chatScrollView = root.Q<ScrollView>("chatScrollView");
        chatInput = root.Q<TextField>("chatInput");
        chatInput.style.display = DisplayStyle.None;

        chatInput.RegisterCallback<KeyDownEvent>(OnInputKeyDown, TrickleDown.TrickleDown);
        // Input longer than 300 characters is cut back to its first 300.
        chatInput.RegisterCallback<ChangeEvent<string>>((evt) =>
        {
            var val = evt.newValue;
            if (val.Length > 300)
                chatInput.value = val.Substring(0, 300);
        });

        chatAction = InputSystem.actions.FindAction("ChatOpen");
        chatAction.performed += ChatAction_performed;

        // The whole chat root is hidden when JavaScriptPlugin.isMobile returns true, but the
        // stale-check coroutine below still starts.
        if (JavaScriptPlugin.isMobile())
            root.visible = false;

        StartCoroutine(CheckForStaleMessages());
    }

    private void ChatAction_performed(InputAction.CallbackContext context)
    {
        // Opening is ignored while any UI element has focus.
        if (UIGroupManager.Instance.IsAnyFocussed(out var _))
            return;
        ToggleChat(true);
    }
    public override void OnDestroy()
    {
        if (chatAction != null) chatAction.performed -= ChatAction_performed;
    }

    private void AddToHistory(string message)
    {
        // Caps the history at 50 entries by dropping the oldest one first.
        if (chatHistory.Count >= 50)
            chatHistory.Dequeue();
        chatHistory.Enqueue(message);
    }

    private void RestoreNextInHistory()
    {
        if (chatHistory.Count == 0)
            return;
        chatHistoryIndex = (chatHistoryIndex + 1) % chatHistory.Count;
        var message = chatHistory.ToArray()[chatHistoryIndex];
        chatInput.value = message;
    }
    private void RestorePreviousInHistory()
    {
        if (chatHistory.Count == 0)
            return;
        // Adding Count before the modulo keeps the index non-negative. With 3 entries and index 0,
        // Up gives (0 - 1 + 3) % 3 = 2, the newest message, while Down from 0 gives 1.
        chatHistoryIndex = (chatHistoryIndex - 1 + chatHistory.Count) % chatHistory.Count;
        var message = chatHistory.ToArray()[chatHistoryIndex];
        chatInput.value = message;
    }

    void OnInputKeyDown(KeyDownEvent evt)
    {
        // Handle Escape key
        if (evt.keyCode == KeyCode.Escape)
        {
            ToggleChat(false);
            // StopPropagation keeps Escape and the arrow keys from reaching any other handler.
            evt.StopPropagation();
            return;
        }

        if (evt.keyCode == KeyCode.UpArrow)
        {
            RestorePreviousInHistory();
            evt.StopPropagation();
            return;
        }
        if (evt.keyCode == KeyCode.DownArrow)
        {
            RestoreNextInHistory();
            evt.StopPropagation();
            return;
        }

        // Only handle Enter key
        if (evt.keyCode != KeyCode.Return)
            return;

        // Blank input sends nothing, but the field is still closed below.
        var val = chatInput.value.Trim();
        if (!string.IsNullOrWhiteSpace(val))
        {
            chatInput.value = "";
            if (NetworkClient.localPlayer != null)
            {
                var chatMessaging = NetworkClient.localPlayer.GetComponent<ChatMessaging>();
                if (chatMessaging != null)
                {
                    // Only messages actually handed to ChatMessaging are stored in the history.
                    AddToHistory(val);
                    chatMessaging.CmdSendChatMessage(val);
                }
                else AddChatLine("Failed to send message! (error: 1)");
            }
            else
            {
                AddChatLine("Failed to send message! (error: 2)");
            }
        }

        ToggleChat(false);
    }

    void ToggleChat(bool? forceShow = null)
    {
        // A request to show a field that is already open returns early, so pressing the key does
        // not wipe text being typed.
        if (forceShow == true && chatInput.style.display == DisplayStyle.Flex)
            return;
        // Null toggles the field, so shown becomes hidden and hidden becomes shown; true or false
        // forces that state.
        var newDisplay = forceShow ?? chatInput.style.display == DisplayStyle.None;

        chatInput.style.display = newDisplay ? DisplayStyle.Flex : DisplayStyle.None;

        if (newDisplay)
        {
            chatHistoryIndex = 0;
            chatScrollView.AddToClassList("active");
            chatInput.value = "";
            // Focusing and scrolling wait until the end of the frame, because the field has only
            // just switched its display.
            StartCoroutine(FocusInput());
            StartCoroutine(ScrollDown());
        }
        else
        {
            chatScrollView.RemoveFromClassList("active");
        }
    }

    IEnumerator FocusInput()
    {
        // Wait until end of frame to ensure UI layout is updated
        yield return new WaitForEndOfFrame();
        // Focus goes to the inner text input element, found by its USS name, rather than to the
        // TextField itself.
        chatInput.Q(TextField.textInputUssName).Focus();
    }

    IEnumerator ScrollDown()
    {
        yield return new WaitForEndOfFrame();
        if (chatScrollView.childCount > 0)
            chatScrollView.ScrollTo(chatScrollView[chatScrollView.childCount - 1]);
    }

    public void AddChatLine(List<ChatPiece> pieces)
    {
        var label = new Label();
        label.AddToClassList("chat-line");

        var text = "";
        foreach (var p in pieces)
        {
            if (p.Color != null)
            {
                Color32 color = p.Color.Value;
                // Each coloured piece is wrapped in a rich-text color tag using hex RGB with alpha
                // dropped; for example r 255, g 128, b 0 becomes color=#FF8000.
                text += $"<color=#{color.r:X2}{color.g:X2}{color.b:X2}>{p.Text}</color>";
            }
            else
            {
                text += p.Text;
            }
        }

        label.text = text;
        label.enableRichText = true;
        chatScrollView.Add(label);

        // Local timestamp that CheckForStaleMessages compares against.
        chatLabels.Add(new ChatMessageLabel(DateTime.Now, label));

        StartCoroutine(ScrollDown());
    }
    public void AddChatLine(string text)
    {
        List<ChatPiece> pieces = new()
            {
                new(text, null)
            };
        AddChatLine(pieces);
    }

    IEnumerator CheckForStaleMessages()
    {
        while (true)
        {
            // No line is marked stale while the chat is open.
            if (chatScrollView.ClassListContains("active"))
            {
                yield return new WaitForSeconds(1);
                continue;
            }
            var now = DateTime.Now;
            // check if it is chat line stale (for clearing purposes)
            for (int i = chatLabels.Count - 1; i >= 0; i--)
            {
                var label = chatLabels[i];
                var textLength = label.Label.text.Length;
                // A line's lifetime is 5 s plus 0.3 s per character, with the per-character part
                // capped at 30 s: 40 characters gives 17 s and 200 gives 35 s. The length includes
                // any color tags in the label text.
                var staleTime = TimeSpan.FromSeconds(MESSAGE_STALE_SECONDS_MIN + Math.Min(MESSAGE_STALE_SECONDS_PER_CHARACTER * textLength, MESSAGE_STALE_SECONDS_MAX));
                if (now - label.Timestamp < staleTime)
                    continue;
                // Marking only adds a class; nothing here removes the label from the list or the
                // scroll view.
                if (!label.Label.ClassListContains("stale"))
                    chatLabels[i].Label.AddToClassList("stale");
            }
            yield return new WaitForSeconds(1);
        }
    }
}

/*
 * Runs one persistent instance that shows modal dialogs as DraggableWindow elements. On every
 * scene load it takes the root element of the UIDocument on its own GameObject and adds the Modals
 * style sheet to it. Alert, Confirm and Query each build a centered 300x200 window through
 * CreateWindow, fill it with a message and buttons, and show it. Every button removes its window
 * from the hierarchy and then runs the caller's callback. A scene must have loaded before any
 * dialog call, because root is set only in the sceneLoaded handler.
 */
using System;
using UI.Controls;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

namespace UI.Controls
{
public class ModalController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static ModalController Instance { get; private set; }

    VisualElement root;

    private void Awake() {
        // A duplicate returns before subscribing to sceneLoaded, so only the kept instance listens
        // for scene loads.
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        SceneManager.sceneLoaded += SceneManager_SceneLoaded;
    }

    private void OnDestroy()
    {
        // For a destroyed duplicate that never subscribed, this removal does nothing.
        SceneManager.sceneLoaded -= SceneManager_SceneLoaded;
    }

    private void SceneManager_SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Needs a UIDocument on the same GameObject; root is fetched again on each scene load.
        UIDocument doc = GetComponent<UIDocument>();
        root = doc.rootVisualElement;

        StyleSheet styleSheet = Resources.Load<StyleSheet>("StyleSheets/Modals");
        root.styleSheets.Add(styleSheet);
    }

    public void Alert(string title, string message, Action onOk = null) {
        DraggableWindow window = CreateWindow(title);
        
        var content = new VisualElement();
        content.AddToClassList("alert-content");
        
        var messageLabel = new Label(message);

        // Removes the window first and then runs the callback; onOk may be null.
        var okButton = new Button(() => {
            window.RemoveFromHierarchy();
            onOk?.Invoke();
        }) { text = "OK" };
        okButton.AddToClassList("button");
        
        content.Add(messageLabel);
        content.Add(okButton);
        window.Add(content);
        
        window.Show();
    }

    public void Confirm(string title, string message, Action onYes, Action onNo = null, string yesText = "Yes", string noText = "No") {
        DraggableWindow window = CreateWindow(title);
        
        var content = new VisualElement();
        content.AddToClassList("alert-content");
        
        var messageLabel = new Label(message);

        var buttonContainer = new VisualElement();
        buttonContainer.style.flexDirection = FlexDirection.Row;

        // The No button is placed before the Yes button in the row, and only Yes gets the "danger"
        // class.
        var noButton = new Button(() => {
            window.RemoveFromHierarchy();
            onNo?.Invoke();
        }) { text = noText };
        noButton.AddToClassList("button");

        var yesButton = new Button(() => {
            window.RemoveFromHierarchy();
            onYes?.Invoke();
        }) { text = yesText };
        yesButton.AddToClassList("button");
        yesButton.AddToClassList("danger");
        
        buttonContainer.Add(noButton);
        buttonContainer.Add(yesButton);
        
        content.Add(messageLabel);
        content.Add(buttonContainer);
        window.Add(content);
        
        window.Show();
    }

    public void Query(string title, string message, Action<string> onOk, Action onCancel = null) {
        DraggableWindow window = CreateWindow(title);
        
        var content = new VisualElement();
        content.AddToClassList("alert-content");
        
        var messageLabel = new Label(message);
        var inputField = new TextField();
        var buttonContainer = new VisualElement();
        buttonContainer.style.flexDirection = FlexDirection.Row;

        var okButton = new Button(() => {
            window.RemoveFromHierarchy();
            // The text is read when OK is clicked, so it is whatever the user typed by then.
            onOk?.Invoke(inputField.value);
        }) { text = "OK" };
        okButton.AddToClassList("button");

        var cancelButton = new Button(() => {
            window.RemoveFromHierarchy();
            onCancel?.Invoke();
        }) { text = "Cancel" };
        cancelButton.AddToClassList("button");
        
        buttonContainer.Add(okButton);
        buttonContainer.Add(cancelButton);
        
        content.Add(messageLabel);
        content.Add(inputField);
        content.Add(buttonContainer);
        window.Add(content);
        
        window.Show();
    }

    /// <summary>
    /// Centers by subtracting half the fixed size using integer screen sizes. Example: on a
    /// 1920x1080 screen this gives left 810 and top 440.
    /// </summary>
    private DraggableWindow CreateWindow(string title) {
        var window = new DraggableWindow();
        window.Title = title;
        window.style.width = 300;
        window.style.height = 200;
        window.style.left = Screen.width / 2 - 150;
        window.style.top = Screen.height / 2 - 100;
        
        root.Add(window);
        return window;
    }
}
}

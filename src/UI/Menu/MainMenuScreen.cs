/*
 * Runs the main menu. Bind finds the window, loading panel, login fields and buttons in a UI
 * Toolkit tree and connects each button to a public UnityEvent, so other code can react to join,
 * local dev, custom connect and quit. Every button except quit first passes the typed email and
 * password to the authenticator. Show, Hide, SetLoading and the Hide methods use the root and
 * elements stored by Bind, so Bind must run first.
 */
using UI.Controls;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class MainMenuScreen : UIGroupBindable
{
    VisualElement root;

    VisualElement loading;

    DraggableWindow window;

    public static MainMenuScreen Instance { get; private set; }

    public UnityEvent onJoinProduction = new UnityEvent();

    public UnityEvent onStartLocalDev = new UnityEvent();

    public UnityEvent<CustomConnectDetails> onCustomConnect = new UnityEvent<CustomConnectDetails>();

    public UnityEvent onQuit = new UnityEvent();

    public MainMenuScreen()
    {
        // Whichever instance was constructed last is the one exposed here.
        Instance = this;
    }

    public override void Bind(VisualElement root)
    {
        TextField loginEmailTextField;
        TextField loginPasswordTextField;

        // Reads the fields at the moment it is called, so each click sends whatever is typed then.
        void SetCredentials()
        {
            (OddSpellManager.Instance.authenticator as ApiAuthenticator).SetCredentials(loginEmailTextField.value, loginPasswordTextField.value);
        }

        this.root = root;
        window = root.Q<DraggableWindow>("window");

        loading = root.Q<VisualElement>("loading");
        // The menu starts with the window shown and the loading panel hidden.
        SetLoading(false);

        loginEmailTextField = root.Q<TextField>("loginEmailTextField");
        loginPasswordTextField = root.Q<TextField>("loginPasswordTextField");

        var joinProductionButton = root.Q<Button>("joinProductionButton");
        joinProductionButton.clicked += () =>
        {
            SetCredentials();
            onJoinProduction.Invoke();
        };

        var startLocalDevButton = root.Q<Button>("startLocalDevButton");
        startLocalDevButton.clicked += () =>
        {
            SetCredentials();
            onStartLocalDev.Invoke();
        };

        var quitButton = root.Q<Button>("quitButton");
        quitButton.clicked += () =>
        {
            onQuit.Invoke();
        };

        var customConnectHostTextField = root.Q<TextField>("customConnectHostTextField");
        var customConnectPortIntegerField = root.Q<IntegerField>("customConnectPortIntegerField");

        var customConnectButton = root.Q<Button>("customConnectButton");
        customConnectButton.clicked += () =>
        {
            SetCredentials();
            // Host and port are also read at click time, not when Bind runs.
            CustomConnectDetails details = new CustomConnectDetails()
            {
                host = customConnectHostTextField.value,
                port = customConnectPortIntegerField.value,
            };
            onCustomConnect.Invoke(details);
        };

        window.Title = "Main Menu (" + Application.version + ")";
        window.SetClosable(false);
    }

    public void HideLocalDev()
    {
        var startLocalDevButton = root.Q<Button>("startLocalDevButton");
        // DisplayStyle.None removes the button from the layout, not just from view.
        startLocalDevButton.style.display = DisplayStyle.None;
    }

    public void HideQuit()
    {
        var quitButton = root.Q<Button>("quitButton");
        quitButton.style.display = DisplayStyle.None;
    }

    internal void Show()
    {
        root.visible = true;
        // Showing the menu also clears any loading state left from before.
        SetLoading(false);
    }

    internal void Hide()
    {
        root.visible = false;
    }

    /// <summary>
    /// With affectWindow false, only the loading panel changes; for example, SetLoading(true,
    /// false) shows the loading panel and leaves the window displayed.
    /// </summary>
    internal void SetLoading(bool isLoading = true, bool affectWindow = true)
    {
        if (isLoading)
        {
            if (affectWindow)
                window.style.display = DisplayStyle.None;
            loading.style.display = DisplayStyle.Flex;
        }
        else
        {
            if (affectWindow)
                window.style.display = DisplayStyle.Flex;
            loading.style.display = DisplayStyle.None;
        }
    }

    public struct CustomConnectDetails
    {
        public string host;

        public int port;
    }
}

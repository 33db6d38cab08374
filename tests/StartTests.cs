/*
 * Starts at the main menu without logging in, then checks the menu's contents, a successful login
 * and failed ones, character creation for a new account, connecting to other servers, the quit
 * request, moving between scenes, saving of flags, and the modal and window controls. Menu actions
 * run through fill, click and wait steps, and results come from the screen dump and from network
 * and camera components. Tests that need a player call LogIn themselves, because the base class
 * only starts the host.
 */
using Mirror;
using OddSpell.Example;
using UI.Controls;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

public class StartTests : Game
{
    [Fact]
    public void MainMenuShowsItsFieldsAndButtons()
    {
        // Nobody is logged in yet, so the dump shows only the menu.
        string screen = Run("screen");

        Assert.Contains("window-title: Main Menu (0.1.0)", screen);
        foreach (string name in new[] { "loginEmailTextField", "loginPasswordTextField", "joinProductionButton: Join", "startLocalDevButton: Start local", "customConnectPortIntegerField: 7777", "customConnectButton: Connect", "quitButton: Quit" })
        {
            Assert.Contains(name, screen);
        }
    }

    [Fact]
    public void LoggingInPlacesTheCharacterInTheStartSceneWithTheCamera()
    {
        LogIn();

        Assert.DoesNotContain("Main Menu", Run("screen"));
        Assert.Contains("Player Alice in GreenMeadow at (0.0,", Run("screen"));
        Assert.Equal("GreenMeadow", OddSpellManager.CurrentSceneName);
        // After login, the camera follows the player's transform and its confiner uses the scene's
        // level bounds.
        Assert.Same(Player.transform, Object.FindObjectOfType<CinemachineCamera>().Target.TrackingTarget);
        Assert.Equal("Level Bounds", Object.FindObjectOfType<CinemachineConfiner2D>().BoundingShape2D.name);
    }

    [Fact]
    public void WrongPasswordOrEmptyEmailShowsTheApiErrorBackAtTheMenu()
    {
        // A wrong password leaves the menu open behind an error modal, and no local player is
        // created.
        LogIn(password: "wrong");
        string screen = Run("screen");
        Assert.Contains("Login failed", screen);
        Assert.Contains(": Wrong email or password.", screen);
        Assert.Contains("Main Menu", screen);
        Assert.Null(NetworkClient.localPlayer);

        // OK dismisses the modal. An email made only of whitespace is refused with its own
        // message.
        Run("click OK", "fill loginEmailTextField  ", "click startLocalDevButton", "wait 0.2");
        Assert.Contains(": Email is required.", Run("screen"));
    }

    [Fact]
    public void AccountWithoutCharacterGetsOneCreated()
    {
        // The account has no character, so one is created on login and the player object carries a
        // name.
        LogIn("new@oddspell.test", "new123");

        Assert.Equal("new", Player.GetComponent<PlayerCustomization>().characterName);
    }

    [Fact]
    public void JoinAfterARefusedLocalStartFailsAndStartLocalStillWorks()
    {
        LogIn(password: "wrong");
        // Joining fails because nothing accepts the connection, and starting locally still works
        // afterwards.
        Run("click OK", "fill loginPasswordTextField alice123", "click joinProductionButton", "wait 0.5");
        Assert.Contains(": Could not connect to localhost.", Run("screen"));

        Run("click OK", "click startLocalDevButton", "wait 0.5");
        Assert.NotNull(NetworkClient.localPlayer);
    }

    [Fact]
    public void ConnectingToAnotherServerSetsHostAndPortFailsBackToTheMenuAndQuitEnds()
    {
        // The host and port typed in are applied to the transport even though the connection
        // fails.
        Run("fill customConnectHostTextField 127.0.0.1", "fill customConnectPortIntegerField 49085", "click customConnectButton", "wait 0.1");
        string screen = Run("screen");
        Assert.Contains("Could not connect to 127.0.0.1.", screen);
        Assert.Equal(49085, ((PortTransport)Transport.active).Port);
        Assert.Contains("Main Menu", screen);

        Run("click OK", "click joinProductionButton", "wait 0.1");
        Assert.Contains("Could not connect to localhost.", Run("screen"));

        // Quitting only sets the host's flag, which the test reads.
        Run("click quitButton");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void SceneTransferRespawnsThePlayerInTheNewScene()
    {
        LogIn();
        var identity = Player.GetComponent<NetworkIdentity>();
        // While the move runs, the current scene name is null. After 0.1 s the player is in the
        // forest at x = 1 with the same identity, and the start scene is still loaded.
        Scenes.Manager.StartCoroutine(OddSpellManager.SendPlayerToNewScene(Player, Player.scene, Scenes.SecondScenePath, new Vector3(1, 1.5f, 0)));
        Assert.Null(OddSpellManager.CurrentSceneName);
        Run("wait 0.1");

        Assert.Equal("DarkForest", OddSpellManager.CurrentSceneName);
        Assert.Equal("DarkForest", Player.scene.name);
        Assert.Equal(1, Player.transform.position.x, 1);
        Assert.Same(identity, NetworkClient.localPlayer);
        Assert.True(SceneManager.GetSceneByPath(Scenes.StartScenePath).isLoaded);
    }

    [Fact]
    public void ProgressIsSavedAndRestoredAtTheNextLogin()
    {
        LogIn();
        // The flag set before the restart is read back as 2 after logging in again.
        Player.GetComponent<PlayerFlagSystem>().SetFlag("quest1.watchplants_passed", 2);
        Host.Stop();
        Host.Start();
        LogIn();

        Assert.Equal(2, Player.GetComponent<PlayerFlagSystem>().Flags.GetInt("quest1.watchplants_passed"));
    }

    [Fact]
    public void ModalsCallBackAndWindowsStayOnScreen()
    {
        string answer = null;
        // The text typed into the query is passed to its callback when OK is clicked, and No calls
        // the second callback of the confirmation.
        ModalController.Instance.Query("Invite", "Name?", text => answer = text);
        Run("type Bob", "click OK");
        Assert.Equal("Bob", answer);

        bool? confirmed = null;
        ModalController.Instance.Confirm("Leave", "Sure?", () => confirmed = true, () => confirmed = false);
        Run("click No");
        Assert.False(confirmed);

        var window = new DraggableWindow();
        window.style.width = 300;
        window.style.height = 200;
        window.style.minWidth = 100;
        window.style.minHeight = 80;
        Object.FindObjectOfType<UIGroupManager>().GetComponent<UIDocument>().rootVisualElement.Add(window);
        window.Show();
        VisualElement titleBar = window.Q("window-titlebar");
        // Dragging the title bar far off screen clamps the window, so it ends with left 0 and top
        // equal to the screen height minus its height of 200.
        titleBar.SendEvent(new PointerDownEvent { position = new Vector3(60, 60) });
        titleBar.SendEvent(new PointerMoveEvent { position = new Vector3(-500, 5000) });
        titleBar.SendEvent(new PointerUpEvent { position = new Vector3(-500, 5000) });
        Assert.Equal(0, window.resolvedStyle.left);
        Assert.Equal(Screen.height - 200, window.resolvedStyle.top);

        VisualElement handle = window.Q("window-resize-handle");
        // Dragging the resize handle to the origin shrinks the window only as far as its minimum
        // size of 100 by 80.
        handle.SendEvent(new PointerDownEvent { position = new Vector3(300, 300) });
        handle.SendEvent(new PointerMoveEvent { position = new Vector3(0, 0) });
        handle.SendEvent(new PointerUpEvent { position = new Vector3(0, 0) });
        Assert.Equal(100, window.resolvedStyle.width);
        Assert.Equal(80, window.resolvedStyle.height);

        // Escape closes the open window.
        Run("key escape");
        Assert.False(window.IsOpen());
    }
}

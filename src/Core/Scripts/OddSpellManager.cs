/*
 * On start, loads the skill database and wires the main menu's buttons to host locally, connect to
 * the production address or a custom host and port, or quit. On the server, each new player is
 * instantiated from its selected character and entered into the start scene. Players move between
 * scenes through SendPlayerToNewScene, which unspawns them, tells the client to unload the old
 * scene, then runs EnterScene. Scenes load additively with their own 2D physics, and clients
 * handle these custom scene messages in OnClientChangeScene, which also keeps CurrentSceneName.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UI.Controls;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's network manager: starts the game from the main menu, places each player in its scene
/// and moves players between scenes.
/// </summary>
public class OddSpellManager : NetworkManager
{
    /// <summary>
    /// Set in Awake; ApiAuthenticator reads apiUrl through it.
    /// </summary>
    public static OddSpellManager Instance { get; private set; }

    /// <summary>
    /// The scene the local player is in; null while it is being moved to another scene.
    /// </summary>
    public static string CurrentSceneName { get; set; }

    [Header("Settings")]
    [Tooltip("Address of the account API.")]
    public string apiUrl = "http://localhost:5080";

    [Tooltip("Address of the production game server.")]
    public string productionAddress = "localhost";

    /// <summary>
    /// Holds a scene path, and EnterScene looks scenes up by that path.
    /// </summary>
    [Scene] public string startScenePath;

    /// <summary>
    /// Position the player is placed at when first entering the start scene.
    /// </summary>
    public Vector2 startPosition;

    // Scenes the server is loading, so that players entering one meanwhile wait for the same load
    private static readonly Dictionary<string, AsyncOperation> sceneLoads = new();

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public override void Start()
    {
        base.Start();
        // Loaded before any menu button can start a host or client.
        SkillData.LoadSkillDatabase();

        var menu = MainMenuScreen.Instance;
        menu.onStartLocalDev.AddListener(() =>
        {
            menu.SetLoading();
            // Stops a running host first, so pressing the button again restarts it.
            StopHost();
            StartHost();
        });
        menu.onJoinProduction.AddListener(() => Connect(productionAddress));
        menu.onCustomConnect.AddListener(details =>
        {
            // The port is set only for transports that have one; others keep their own setting.
            if (Transport.active is PortTransport portTransport)
                portTransport.Port = (ushort)details.port;
            Connect(details.host);
        });
        menu.onQuit.AddListener(Application.Quit);

        // Local hosting is offered only in debug builds.
        if (!Debug.isDebugBuild)
            menu.HideLocalDev();
        // Quit is hidden in the browser build.
        if (Application.platform == RuntimePlatform.WebGLPlayer)
            menu.HideQuit();
    }

    private void Connect(string address)
    {
        MainMenuScreen.Instance.SetLoading();
        StopHost();
        networkAddress = address;
        StartClient();
    }

    public override void OnStartClient()
    {
        // A teleport clears the scene name until the next LoadAdditive scene message sets it
        // again.
        NetworkClient.RegisterHandler<TeleportedMessage>(_ => CurrentSceneName = null);
    }

    public override void OnClientConnect()
    {
        base.OnClientConnect();
        MainMenuScreen.Instance.Hide();
    }

    public override void OnClientDisconnect()
    {
        CurrentSceneName = null;
        MainMenuScreen.Instance.Show();
        // Only a client-only session shows the alert; the host's own client gets none.
        if (mode == NetworkManagerMode.ClientOnly)
        {
            ModalController.Instance.Alert("Disconnected", $"Could not connect to {networkAddress}.");
        }
    }

    public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
    {
        // The host's client shares the server's scenes: nothing to load or unload here; a remote client loads and unloads them itself.
        if (mode == NetworkManagerMode.ClientOnly && customHandling)
        {
            // With custom handling the load or unload is done here, and FinishClientSceneChange
            // waits for it.
            StartCoroutine(FinishClientSceneChange(sceneOperation == SceneOperation.UnloadAdditive
                ? SceneManager.UnloadSceneAsync(newSceneName)
                : SceneManager.LoadSceneAsync(newSceneName, new LoadSceneParameters(LoadSceneMode.Additive, LocalPhysicsMode.Physics2D))));
        }

        // Runs in every mode, so the host also tracks CurrentSceneName.
        if (sceneOperation == SceneOperation.UnloadAdditive)
        {
            CurrentSceneName = null;
        }
        else if (sceneOperation == SceneOperation.LoadAdditive)
        {
            // The server sends scene paths, so the scene is found by path and only its short name
            // is stored.
            Scene scene = SceneManager.GetSceneByPath(newSceneName);
            CurrentSceneName = scene.name;
            StartCoroutine(HandleLevelBoundsWhenPlayerIsIn(scene));
        }
    }

    private IEnumerator FinishClientSceneChange(AsyncOperation operation)
    {
        yield return operation;
        // The flag is cleared and OnClientSceneChanged is called here, after the operation
        // completes, because this path does the load itself.
        NetworkClient.isLoadingScene = false;
        OnClientSceneChanged();
    }

    private IEnumerator HandleLevelBoundsWhenPlayerIsIn(Scene scene)
    {
        // Waits one frame before looking for the local player; if none exists then, the level
        // bounds are not set.
        yield return null;
        if (NetworkClient.localPlayer != null)
        {
            NetworkClient.localPlayer.GetComponent<PlayerCamera>().HandleLevelBounds(scene);
        }
    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        // ApiAuthenticator stored this on login; the selected character names the player object
        // and its customization.
        var character = ((AuthenticatedPlayer)conn.authenticationData).selectedCharacter;
        GameObject player = Instantiate(playerPrefab);
        player.name = character.name;
        player.GetComponent<PlayerCustomization>().characterName = character.name;
        StartCoroutine(EnterScene(conn, player, startScenePath, startPosition));
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        // Party handling and the save run before base.OnServerDisconnect removes the player; the
        // save is skipped when the connection has no AuthenticatedPlayer.
        PlayerPartyHandler.HandleDisconnect(conn);
        (conn.authenticationData as AuthenticatedPlayer)?.Save();
        base.OnServerDisconnect(conn);
    }

    /// <summary>
    /// Moves a player to another scene: the server loads the scene if needed, the player leaves the old scene
    /// and is added again in the new one at the position. Server only.
    /// </summary>
    public static IEnumerator SendPlayerToNewScene(GameObject player, Scene fromScene, string toScenePath, Vector3 position)
    {
        NetworkConnectionToClient conn = player.GetComponent<NetworkIdentity>().connectionToClient;
        // A player object with no client connection stays where it is.
        if (conn == null)
        {
            Debug.LogWarning($"[Server] {player.name} has no connection; not moved to {toScenePath}");
            yield break;
        }
        // Unspawn keeps the GameObject alive, so EnterScene can move it and add it again.
        NetworkServer.RemovePlayerForConnection(conn, RemovePlayerOptions.Unspawn);
        // customHandling makes the client's OnClientChangeScene unload the old scene itself.
        conn.Send(new SceneMessage { sceneName = fromScene.path, sceneOperation = SceneOperation.UnloadAdditive, customHandling = true });
        yield return EnterScene(conn, player, toScenePath, position);
    }

    private static IEnumerator EnterScene(NetworkConnectionToClient conn, GameObject player, string scenePath, Vector3 position)
    {
        if (!SceneManager.GetSceneByPath(scenePath).isLoaded)
        {
            // Players entering the same unloading scene at once share one AsyncOperation, so the
            // scene loads only once.
            if (!sceneLoads.TryGetValue(scenePath, out AsyncOperation load))
            {
                sceneLoads[scenePath] = load = SceneManager.LoadSceneAsync(scenePath, new LoadSceneParameters(LoadSceneMode.Additive, LocalPhysicsMode.Physics2D));
            }
            yield return load;
            // The first coroutine to resume removes the entry; later removals find nothing.
            sceneLoads.Remove(scenePath);
        }
        // Moved only after the scene is loaded, since MoveGameObjectToScene needs a loaded scene.
        SceneManager.MoveGameObjectToScene(player, SceneManager.GetSceneByPath(scenePath));
        player.transform.position = position;
        // The scene message goes out before AddPlayerForConnection, so the client starts loading
        // the scene before the player spawns there.
        conn.Send(new SceneMessage { sceneName = scenePath, sceneOperation = SceneOperation.LoadAdditive, customHandling = true });
        NetworkServer.AddPlayerForConnection(conn, player);
        Debug.Log($"[Server] {player.name} entered {scenePath}");
    }
}

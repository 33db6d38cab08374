/*
 * Handles a player's death and respawn on the server and shows the matching death screen on the
 * owning client. When the inherited death event fires, the player gets a chat message and a
 * coroutine moves them to the respawn scene, deactivates them, waits and reactivates them. Two
 * target RPCs create the countdown screen on death and remove it on respawn. The "kill" and
 * "respawn" chat commands act on the caller, or on any connected player found by character name in
 * any scene.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerHealth : TargetHealth
{
    [Scene] public string RespawnScenePath;
    public Vector2 RespawnStartPosition;
    public GameObject deathScreenPrefab;
    /// <summary>
    /// Static so the respawn RPC can find the screen the kill RPC made; there is one slot per
    /// process, shared by every PlayerHealth instance.
    /// </summary>
    static GameObject currentDeathScreen;

    public override bool IsMonster => false;

    static PlayerHealth()
    {
        // Runs once per type, so both chat commands are registered before any instance exists.
        ChatCommandRegistry.RegisterCommandsFrom(typeof(PlayerHealth));
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Subscribed only on the server, and removed again in OnStopServer so a restarted server
        // does not add a second listener.
        OnDeath.AddListener(OnPlayerDeath);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        OnDeath.RemoveListener(OnPlayerDeath);
    }

    protected override void SpawnDamageNumber(float damageAmount, Vector3 position)
    {
        numberSpawner.SpawnNumber("friendlyDamage", Mathf.CeilToInt(damageAmount), transform.position);
    }

    [Server]
    void OnPlayerDeath()
    {
        GetComponent<ChatMessaging>().SendSystemError("You have died...");

        KillPlayer();
    }

    [Server]
    public void KillPlayer(float respawnAfterSeconds = 5f)
    {
        // Started on the manager singleton rather than on this component because this GameObject
        // is deactivated partway through, and Unity stops coroutines running on an inactive
        // object.
        OddSpellManager.Instance.StartCoroutine(KillPlayerAndChangeScene(respawnAfterSeconds));
        TargetRpcPlayerKilled(connectionToClient, respawnAfterSeconds);
    }

    [Server]
    public void RespawnPlayer()
    {
        // Clears the inherited knockback flag before the player becomes active again.
        isKnockback = false;
        gameObject.SetActive(true);

        TargetRpcPlayerRespawned(connectionToClient);
    }

    [TargetRpc]
    public void TargetRpcPlayerKilled(NetworkConnectionToClient target, float respawnAfterSeconds)
    {
        if (deathScreenPrefab != null)
        {
            // Stored in the shared static so TargetRpcPlayerRespawned can destroy it later.
            currentDeathScreen = Instantiate(deathScreenPrefab);
            currentDeathScreen.GetComponent<RespawnCountdown>().countdownFrom = respawnAfterSeconds;
        }
    }

    [TargetRpc]
    public void TargetRpcPlayerRespawned(NetworkConnectionToClient target)
    {
        if (currentDeathScreen != null)
        {
            Destroy(currentDeathScreen);
        }
    }

    [Server]
    public IEnumerator KillPlayerAndChangeScene(float respawnAfterSeconds)
    {
        // Waits until the scene transfer finishes, so the player is deactivated only once they are
        // in the respawn scene.
        yield return OddSpellManager.SendPlayerToNewScene(this.gameObject, gameObject.scene, RespawnScenePath, RespawnStartPosition);

        gameObject.SetActive(false);

        // With the default of 5 seconds, the player stays inactive for 5 seconds, matching the
        // countdown sent to the client.
        yield return new WaitForSeconds(respawnAfterSeconds);

        RespawnPlayer();
    }

    [ChatCommand("kill", "Kill a player or yourself.")]
    public static void KillCommand(NetworkBehaviour caller, [CommandParameter("target_name")] string targetName = null)
    {
        GameObject playerObject = null;

        if (string.IsNullOrEmpty(targetName))
        {
            playerObject = caller.gameObject;
        }
        else
        {
            // Find player by name regardless of if they are in the same scene or not.
            // Get the connection identity with targetName in PlayerCustomization component.
            foreach (var playerConnPair in NetworkServer.connections)
            {
                // Skips empty slots, unauthenticated connections and connections with no spawned
                // player object.
                if (playerConnPair.Value == null || !playerConnPair.Value.isAuthenticated || playerConnPair.Value.identity == null)
                    continue;

                var playerCustomization = playerConnPair.Value.identity.GetComponent<PlayerCustomization>();
                // Compares lower-cased names, so "Mage" matches "mage"; the first matching
                // connection wins.
                if (playerCustomization != null && playerCustomization.characterName.ToLower() == targetName.ToLower())
                {
                    playerObject = playerConnPair.Value.identity.gameObject;
                    break;
                }
            }

            if (playerObject == null)
            {
                caller.GetComponent<ChatMessaging>().SendSystemError($"Player '{targetName}' not found.");
                return;
            }
        }

        // Always uses a 5-second delay, whoever is targeted.
        playerObject.GetComponent<PlayerHealth>().KillPlayer(5f);
    }


    [ChatCommand("respawn", "Respawn a player or yourself.")]
    public static void RespawnCommand(NetworkBehaviour caller, [CommandParameter("target_name")] string targetName = null)
    {
        GameObject playerObject = null;
        NetworkConnectionToClient playerConnection = null;

        if (string.IsNullOrEmpty(targetName))
        {
            playerObject = caller.gameObject;
            playerConnection = caller.connectionToClient;
        }
        else
        {
            // Find player by name regardless of if they are in the same scene or not.
            // Get the connection identity with targetName in PlayerCustomization component.
            foreach (var playerConnPair in NetworkServer.connections)
            {
                if (playerConnPair.Value == null || !playerConnPair.Value.isAuthenticated || playerConnPair.Value.identity == null)
                    continue;

                var playerCustomization = playerConnPair.Value.identity.GetComponent<PlayerCustomization>();
                if (playerCustomization != null && playerCustomization.characterName.ToLower() == targetName.ToLower())
                {
                    playerObject = playerConnPair.Value.identity.gameObject;
                    playerConnection = playerConnPair.Value;
                    break;
                }
            }

            if (playerObject == null || playerConnection == null)
            {
                caller.GetComponent<ChatMessaging>().SendSystemError($"Player '{targetName}' not found.");
                return;
            }
        }

        // Reactivates at once, with no scene change and no delay.
        playerObject.GetComponent<PlayerHealth>().RespawnPlayer();
    }

}

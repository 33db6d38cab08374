/*
 * On the local player's start, finds the one object tagged "Cinemachine Camera", makes its camera
 * track this player and snaps it to the player, then confines it to the current scene's level
 * bounds. HandleLevelBounds can also be called on its own with another scene: it gathers colliders
 * tagged "Level Bounds" under that scene's root objects and hands the single match to the camera
 * object's 2D confiner. Every lookup goes through EnsureExactlyOne, which logs an error and stops
 * the setup when it finds zero or several objects or a missing component.
 */
using System.Collections.Generic;
using Mirror;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class PlayerCamera : NetworkBehaviour
{
    /// <summary>
    /// Succeeds only when the array holds exactly one object and that object carries T; with two
    /// tagged objects it returns false and leaves the component at default.
    /// </summary>
    private bool EnsureExactlyOne<T>(GameObject[] gameObjects, out T component) where T : Component
    {
        if (gameObjects.Length != 1)
        {
            Debug.LogErrorFormat("{0} Game Objects found with tag '{1}', exactly 1 expected!", gameObjects.Length, typeof(T).Name);
            component = default;
            return false;
        }
        component = gameObjects[0].GetComponent<T>();
        if (component == null)
        {
            Debug.LogErrorFormat("Game Object {0} does not have a {1} component!", gameObjects[0].name, typeof(T).Name);
            return false;
        }

        return true;
    }

    public override void OnStartLocalPlayer()
    {
        var cinemachineGameObjects = GameObject.FindGameObjectsWithTag("Cinemachine Camera");
        if (!EnsureExactlyOne(cinemachineGameObjects, out CinemachineCamera playerCamera))
        {
            return;
        }

        // The same tagged object must carry both the camera and the 2D confiner.
        if (!EnsureExactlyOne(cinemachineGameObjects, out CinemachineConfiner2D playerCameraConfiner))
        {
            return;
        }

        playerCamera.Target = new CameraTarget { TrackingTarget = transform };
        playerCamera.ForceCameraPosition(transform.position, Quaternion.identity);

        if (OddSpellManager.CurrentSceneName != null)
        {
            Scene scene = SceneManager.GetSceneByName(OddSpellManager.CurrentSceneName);
            HandleLevelBounds(scene);
        }

        else
        {
            Debug.LogError($"Faded in {OddSpellManager.CurrentSceneName} scene. Player camera bounds not updated. ({NetworkClient.localPlayer})");
        }
    }

    internal void HandleLevelBounds(Scene scene)
    {
        List<GameObject> globalBoundAreaObjects = new List<GameObject>();
        GameObject[] rootGameObjects = scene.GetRootGameObjects();
        if (rootGameObjects.Length == 0)
        {
            return;
        }

        foreach (GameObject gameObject in rootGameObjects)
        {
            // Only active colliders are collected, and those on the root itself count too.
            Collider2D[] colliders = gameObject.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D collider in colliders)
            {
                if (collider.CompareTag("Level Bounds"))
                {
                    globalBoundAreaObjects.Add(collider.gameObject);
                }
            }
        }

        // Zero or several tagged colliders leave the confiner's bounding shape unchanged.
        if (!EnsureExactlyOne(globalBoundAreaObjects.ToArray(), out Collider2D globalBoundArea))
        {
            return;
        }

        GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("Cinemachine Camera");
        if (!EnsureExactlyOne(gameObjects, out CinemachineConfiner2D confiner))
        {
            return;
        }

        confiner.BoundingShape2D = globalBoundArea;
    }
}

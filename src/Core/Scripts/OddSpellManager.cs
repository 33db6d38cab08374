using System;
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OddSpellManager : NetworkManager
{
    public static OddSpellManager Instance { get; private set; }

    public static string CurrentSceneName { get; set; }

    public static IEnumerator SendPlayerToNewScene(GameObject player, Scene fromScene, string toScenePath, Vector3 position)
    {
        throw new NotImplementedException();
    }
}

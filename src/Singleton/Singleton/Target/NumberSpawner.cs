using System;
using Mirror;
using UnityEngine;

public class NumberSpawner : NetworkBehaviour
{
    public void SpawnNumber(string setName, int number, Vector3 position) => throw new NotImplementedException();

    [TargetRpc]
    public void SpawnNumber(NetworkConnection target, string setName, int number, Vector3 position) => throw new NotImplementedException();
}

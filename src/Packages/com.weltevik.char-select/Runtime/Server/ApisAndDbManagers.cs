using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct AuthenticatedAccount
{
    public string id;
    public string email;
}

public struct ApiLoginRequest
{
    public string email;
    public string password;
}

public struct ApiCreateCharacterRequest
{
    public string accountId;
    public string name;
}

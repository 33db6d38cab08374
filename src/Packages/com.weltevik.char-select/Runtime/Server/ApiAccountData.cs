/*
 * Plain data shapes with public fields: an account, one of its characters with named flags, and
 * the bodies of a login and a character-creation request.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct AuthenticatedAccount
{
    public string id;
    public string email;
}

[Serializable]
public class AuthenticatedAccountCharacter
{
    public string id;
    public string name;
    /// <summary>
    /// Starts as an empty dictionary, so a newly constructed character has no flags rather than a
    /// null map.
    /// </summary>
    public Dictionary<string, FlagValue> Flags = new();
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

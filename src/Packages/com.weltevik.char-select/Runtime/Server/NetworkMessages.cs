/*
 * Mirror network messages for character selection: a version check, an error to display,
 * selecting, creating and removing characters, and listing them. Each is a struct of public fields
 * that Mirror serializes for sending.
 */
using Mirror;
using System;

public struct VersionMessage : NetworkMessage
{
    public string Version;
}

public struct ShowErrorMessage : NetworkMessage
{
    public string Message;
}

public struct SelectCharacterMessage : NetworkMessage
{
    public string id;
}

public struct CreateCharacterMessage : NetworkMessage
{
    public string name;
}

public struct CreatedCharacterMessage : NetworkMessage
{
    /// <summary>
    /// Sends a whole character record, whereas selection and removal send only its id.
    /// </summary>
    public AuthenticatedAccountCharacter character;
}

public struct RemoveCharacterMessage : NetworkMessage
{
    public string id;
}

public struct RemovedCharacterMessage : NetworkMessage
{
    public string id;
}

public struct ShowCharactersMessage : NetworkMessage
{
    /// <summary>
    /// The character list travels as one JSON string rather than as a typed collection.
    /// </summary>
    public string charactersJson;
}

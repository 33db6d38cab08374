/*
 * The client sends its stored email and password in an AuthRequestMessage. The server posts them
 * to the API's /login and, when the account has no characters, posts to /characters to create one.
 * On success, the server stores an AuthenticatedPlayer as the connection's authentication data,
 * sends AuthAcceptedMessage and accepts. On any error, the server sends ShowErrorMessage, which
 * the client shows as an alert, and then rejects. SetCredentials must be called before connecting,
 * because OnClientAuthenticate sends whatever the fields hold.
 */
using System;
using System.Collections;
using Mirror;
using Newtonsoft.Json;
using UI.Controls;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Logs the client in with its email and password: the server asks the account API and selects the account's
/// first character, creating one when the account has none.
/// </summary>
public class ApiAuthenticator : NetworkAuthenticator
{
    private string email;

    private string password;

    public struct AuthRequestMessage : NetworkMessage
    {
        public string email;
        public string password;
    }

    public struct AuthAcceptedMessage : NetworkMessage
    {
    }

    public void SetCredentials(string email, string password)
    {
        this.email = email;
        this.password = password;
    }

    public override void OnStartServer()
    {
        // false lets the handler receive messages from connections that are not yet authenticated,
        // which this request always comes from.
        NetworkServer.RegisterHandler<AuthRequestMessage>(OnAuthRequestMessage, false);
    }

    public override void OnStartClient()
    {
        // Also registered without requiring authentication, since both replies arrive before the
        // client is accepted.
        NetworkClient.RegisterHandler<AuthAcceptedMessage>(_ => ClientAccept(), false);
        NetworkClient.RegisterHandler<ShowErrorMessage>(msg => ModalController.Instance.Alert("Login failed", msg.Message), false);
    }

    public override void OnClientAuthenticate()
    {
        NetworkClient.Send(new AuthRequestMessage { email = email, password = password });
    }

    [Server]
    private void OnAuthRequestMessage(NetworkConnectionToClient conn, AuthRequestMessage msg)
    {
        StartCoroutine(Authenticate(conn, msg));
    }

    [Server]
    private IEnumerator Authenticate(NetworkConnectionToClient conn, AuthRequestMessage msg)
    {
        string apiUrl = OddSpellManager.Instance.apiUrl;
        ApiAuthenticationResponse response = null;
        string error = null;

        // The callbacks write into the locals, so after this yield either response or error has
        // been set.
        yield return Post<ApiAuthenticationResponse>(apiUrl + "/login", new ApiLoginRequest { email = msg.email, password = msg.password }, r => response = r, e => error = e);
        if (error == null && response.characters.Count == 0)
        {
            // Names the new character after the part of the email before '@': "player1@host" gives
            // "player1".
            var request = new ApiCreateCharacterRequest { accountId = response.account.id, name = msg.email.Split('@')[0] };
            // The created character is appended to the response's list, so the code below selects
            // it as characters[0].
            yield return Post<AuthenticatedAccountCharacter>(apiUrl + "/characters", request, c => response.characters.Add(c), e => error = e);
        }

        if (error != null)
        {
            Debug.LogWarning($"[Server] Login of {msg.email} refused: {error}");
            conn.Send(new ShowErrorMessage { Message = error });
            // let the message reach the client before it is disconnected
            yield return null;
            ServerReject(conn);
            yield break;
        }

        // Selects the first character; after the creation step the list holds at least the created
        // one.
        conn.authenticationData = new AuthenticatedPlayer(response.account, response.characters, response.characters[0]);
        conn.Send(new AuthAcceptedMessage());
        ServerAccept(conn);
    }

    private static IEnumerator Post<T>(string url, object body, Action<T> onSuccess, Action<string> onError)
    {
        // using disposes the request when the coroutine ends.
        using var request = UnityWebRequest.Post(url, JsonConvert.SerializeObject(body), "application/json");
        yield return request.SendWebRequest();

        // There are three outcomes: success parses the body as T, an HTTP error status tries the
        // API's error body, and anything else (such as a connection error) reports request.error.
        if (request.result == UnityWebRequest.Result.Success)
        {
            onSuccess(JsonConvert.DeserializeObject<T>(request.downloadHandler.text));
        }
        else if (request.result == UnityWebRequest.Result.ProtocolError)
        {
            string error = request.error;
            try
            {
                // A body without an Error field, or a null body, keeps request.error as the
                // message.
                error = JsonConvert.DeserializeObject<ApiClientErrorMessage>(request.downloadHandler.text)?.Error ?? error;
            }
            catch (JsonException)
            {
                // not a JSON error body: keep the request's error
            }
            onError(error);
        }
        else
        {
            onError(request.error);
        }
    }
}

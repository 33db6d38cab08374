// Stand-in for UnityWebRequest (Unity): the project's HTTP calls, sent with .NET's HttpClient and done when SendWebRequest returns. Written from the project's callers.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking;

public class DownloadHandler
{
    public string text { get; internal set; }
}

public class UnityWebRequestAsyncOperation : AsyncOperation
{
}

public class UnityWebRequest : IDisposable
{
    public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

    static readonly HttpClient client = new HttpClient();

    readonly string url;
    readonly string postData;
    readonly string contentType;

    public Result result { get; private set; }
    public long responseCode { get; private set; }
    public string error { get; private set; }
    public DownloadHandler downloadHandler { get; } = new DownloadHandler();

    UnityWebRequest(string url, string postData, string contentType)
    {
        this.url = url;
        this.postData = postData;
        this.contentType = contentType;
    }

    public static UnityWebRequest Post(string uri, string postData, string contentType) => new UnityWebRequest(uri, postData, contentType);

    /// <summary>
    /// Sends the POST and reads the whole body before returning, so the operation handed back is
    /// already done. Unity's SendWebRequest returns at once, and the request finishes on later
    /// frames.
    /// </summary>
    public UnityWebRequestAsyncOperation SendWebRequest()
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(postData, Encoding.UTF8, contentType) };
            using HttpResponseMessage response = client.Send(request);
            responseCode = (long)response.StatusCode;
            downloadHandler.text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
        }
        catch (HttpRequestException e)
        {
            result = Result.ConnectionError;
            error = e.Message;
        }
        var operation = new UnityWebRequestAsyncOperation();
        operation.Complete();
        return operation;
    }

    public void Dispose()
    {
    }
}

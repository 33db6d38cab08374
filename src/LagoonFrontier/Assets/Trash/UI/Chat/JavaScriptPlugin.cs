using UnityEngine;

/// <summary>
/// Questions about the browser the WebGL build runs in.
/// </summary>
public static class JavaScriptPlugin
{
    /// True only in a mobile browser; false off WebGL.
    public static bool isMobile()
    {
        return Application.platform == RuntimePlatform.WebGLPlayer && Application.isMobilePlatform;
    }
}

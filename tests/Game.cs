using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using OddSpell.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the example host for each test, with its own save folder, and stops it afterwards.
/// </summary>
public abstract class Game : IDisposable
{
    /// <summary>
    /// Log messages of this test only, since each test builds its own instance.
    /// </summary>
    protected readonly List<string> logs = new();

    protected Game(bool batchMode = false)
    {
        // A fresh save folder per test keeps saves from other tests out.
        Environment.SetEnvironmentVariable("ODDSPELL_DATA", Path.Combine(Path.GetTempPath(), "OddSpellTests", Guid.NewGuid().ToString()));
        Debug.printToConsole = false;
        // Removed in Dispose, so handlers from finished tests don't keep collecting messages.
        Application.logMessageReceived += OnLog;
        Application.isBatchMode = batchMode;
        Host.Start();
    }

    void OnLog(string condition, string stackTrace, LogType type) => logs.Add(condition);

    public void Dispose()
    {
        Host.Stop();
        Application.logMessageReceived -= OnLog;
    }

    /// Runs the example's input lines and returns what they print.
    protected static string Run(params string[] lines)
    {
        // Steps that print nothing give null and are left out of the joined output.
        return string.Join("\n", lines.Select(Host.Execute).Where(output => output != null));
    }

    protected static void LogIn(string email = "alice@oddspell.test", string password = "alice123")
    {
        // The wait lets the login finish before the test goes on.
        Run($"fill loginEmailTextField {email}", $"fill loginPasswordTextField {password}", "click startLocalDevButton", "wait 0.5");
    }

    protected static GameObject Player => NetworkClient.localPlayer.gameObject;
}

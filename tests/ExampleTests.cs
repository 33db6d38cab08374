/*
 * Runs the example program's entry point with a scripted console and checks what it prints. Input
 * comes from a string reader and output goes to a string writer, and the real console output is
 * restored even if the run throws. The environment variable points the save data at a fresh
 * temporary folder, so nothing saved by earlier runs affects this one.
 */
using System;
using System.IO;
using OddSpell.Example;
using UnityEngine;
using Xunit;

/// Issue 17: the example program answers a step it can't read, and goes on.
public class ExampleTests
{
    [Fact]
    public void StepsThatCannotBeReadAreAnsweredAndTheRunGoesOn()
    {
        Environment.SetEnvironmentVariable("ODDSPELL_DATA", Path.Combine(Path.GetTempPath(), "OddSpellTests", Guid.NewGuid().ToString()));
        Debug.printToConsole = false;
        Application.isBatchMode = false;
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetIn(new StringReader("join bob@oddspell.test bob123\nkey zz\nwait\nwait abc\nfill loginEmailTextField alice@oddspell.test\nfill loginPasswordTextField alice123\nclick startLocalDevButton\nwait 0.5\nscreen\n"));
        Console.SetOut(output);
        try
        {
            typeof(Host).Assembly.EntryPoint.Invoke(null, new object[] { Array.Empty<string>() });
        }
        finally
        {
            Console.SetOut(console);
        }

        string[] lines = output.ToString().Split('\n');
        Assert.Equal("bob@oddspell.test could not join.", lines[0]);
        Assert.StartsWith("Could not read step: key zz (", lines[1]);
        Assert.StartsWith("Could not read step: wait (", lines[2]);
        Assert.StartsWith("Could not read step: wait abc (", lines[3]);
        // Later steps still take effect after the unreadable ones, because the screen dump shows
        // the logged-in player.
        Assert.Contains("Player Alice in GreenMeadow", output.ToString());
    }
}

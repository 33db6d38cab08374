using System.Linq;
using OddSpell.Example;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class WorldTests : Game
{
    readonly ITestOutputHelper output;

    public WorldTests(ITestOutputHelper output)
    {
        this.output = output;
        LogIn();
    }

    void P(string what)
    {
        if (Mirror.NetworkClient.localPlayer == null) { output.WriteLine(what + ": no player"); return; }
        output.WriteLine($"{what}: {Player.scene.name} {Player.transform.position} v={Player.GetComponent<Rigidbody2D>().linearVelocity} g={Player.GetComponent<JumpController>().IsGrounded}");
    }

    [Fact]
    public void Scratch()
    {
        P("start");
        Run("hold d 3"); P("d3");
        Run("key f", "wait 0.5"); P("portal");
        for (int i = 0; i < 6; i++) { Run("hold space 0.5", "wait 1"); P("jump"); }
        Run("hold a 0.7"); P("a");
        Run("key f", "wait 0.5"); P("portal");
        for (int i = 0; i < 6; i++) { Run("hold space 0.5", "wait 1"); P("jump"); }
        foreach (var l in logs) output.WriteLine(l);
    }
}

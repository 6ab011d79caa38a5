/*
 * Launches the game through the shared GameTest harness and checks the menu's effects: the
 * starting scene with the player standing on ground above the base floor, a scripted click on
 * ExitGame ending the host's frame loop, and the two link buttons each writing an OpenURL line to
 * standard output.
 */
using System;
using System.IO;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void LaunchGameLoadsTheLevelWithThePlayerOnGroundAndTheBaseFloor()
    {
        var game = Launch();
        Assert.Equal("PlatformHell", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector2(-50, 50), (Vector2)Player.transform.position);
        // Probes 0.7 units below the player's position on the player's own ground mask, so a hit
        // means a collider sits under the spawn point.
        Assert.NotNull(Physics2D.OverlapPoint((Vector2)Player.transform.position + Vector2.down * .7f, Player.WhatIsGround));
        Assert.True(TowerControl.Control.TowerHeight >= 1);
        Assert.Contains(MeshGenerator.MG.Shapes, s => s.transform.position.y < TowerControl.Control.TowerStageHeight && Mathf.Abs(s.transform.position.x) < 40);
    }

    [Fact]
    public void ExitGameEndsTheLoop()
    {
        // The script clicks ExitGame on frame 5, so a return of 5 shows the loop stopped on the
        // quit request and never reached the status line queued for frame 100.
        int frames = Game.Run(new StringReader("5 click ExitGame\n100 status\n"), TextWriter.Null);
        Assert.True(Host.QuitRequested);
        Assert.Equal(5, frames);
    }

    [Fact]
    public void LinksAreHandedToOpenURL()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Standard output is redirected into a buffer and restored in the finally block, so a
        // throwing call cannot leave later tests writing into this buffer.
        Console.SetOut(output);
        try { Scenes.Menu.GoFacebook(); Scenes.Menu.GoTwitter(); }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL: https://www.facebook.com/", output.ToString());
        Assert.Contains("OpenURL: https://twitter.com/", output.ToString());
    }
}

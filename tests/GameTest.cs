using System;
using EngineHost;
using UnityEngine;
using Xunit;

// The engine's state is static, as Unity's is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the example does: a fresh engine, the example's scenes and
/// prefabs, the main menu, PlayerPrefs in memory. A script exception logged by the engine fails
/// the test.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest(string boardUrl = "http://127.0.0.1:9/")
    {
        Host.Reset();
        Game.Setup(null, boardUrl, 1);
    }

    /// <summary>Clicks Play in the menu and runs the level's first frames.</summary>
    protected static GameControl Launch(int frames = 3)
    {
        Scenes.Menu.LaunchGame();
        Host.Frames(frames);
        return GameControl.Control;
    }

    protected static Player Player => GameControl.Control.PLs[0];

    /// <summary>A plain shape made by the game's MeshGenerator from world points.</summary>
    protected static Shape MakeShape(params Vector2[] points) =>
        MeshGenerator.MG.CreateNewShape(points, new Vector2[0], null, null, 1, false);

    protected static Shape Square(float x, float y, float size) => MakeShape(
        new Vector2(x, y), new Vector2(x, y + size), new Vector2(x + size, y + size), new Vector2(x + size, y));

    /// <summary>Holds a button for one frame, then lets it go.</summary>
    protected static void Tap(string button)
    {
        Host.SetButton(button, true);
        Host.Frame();
        Host.SetButton(button, false);
    }

    public void Dispose()
    {
        var errors = string.Join("\n", Host.Errors);
        if (GameControl.Control != null) GameTime.GTime = 1;
        Host.Reset();
        Assert.True(errors.Length == 0, errors);
    }
}

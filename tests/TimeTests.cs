/*
 * Checks the time controls. The Time input eases GameTime.GTime between 1 and 0.1, which rescales
 * shape body masses and velocities, music pitch and the post effect's desaturation, while a shape
 * close to the player runs on a local OTime below 1. The easing halts while paused, and setting
 * GTime directly rescales bodies at once, freezing them as kinematic at 0 and restoring them at
 * the new scale.
 */
using System.Linq;
using EngineHost;
using UnityEngine;
using Xunit;

public class TimeTests : GameTest
{
    /// <summary>The music's player: SoundControl makes it with new GameObject() and keeps no reference.</summary>
    static SoundPlayer Music => UnityEngine.Object.FindObjectsOfType<SoundPlayer>().Single(s => s.AS.clip == SoundControl.Control.Music);

    static float Desaturation => Camera.main.GetComponent<PostEffect>().PostFXLight.GetFloat("_Desaturation");

    [Fact]
    public void SlowTimeRescalesShapesMusicAndPostEffectAndTheBubbleSlowsNearShapes()
    {
        Launch();
        var near = Square(-45, 52, 1);
        var far = Square(100, 50, 1);
        far.RB.velocity = new Vector2(10, 0);
        Host.Frame();
        // The square near the player gets an OTime below 1 and a body mass of Mass / OTime; the
        // far one keeps OTime 1.
        Assert.True(near.OTime < 1);
        Assert.Equal(near.Mass / near.OTime, near.RB.mass, 3);
        Assert.Equal(1, far.OTime);

        Tap("P1_Time");
        Host.Frames(30);
        Assert.Equal(.1f, GameTime.GTime);
        // At 0.1 the far shape's body mass is Mass / 0.1 and its speed of 10 drops to 1. Music
        // pitch is Lerp(0.75, 1, 0.1) = 0.775, and desaturation is 0.1.
        Assert.Equal(far.Mass / .1f, far.RB.mass, 3);
        Assert.Equal(1, far.RB.velocity.x, 3);
        Assert.Equal(Mathf.Lerp(.75f, 1, .1f), Music.AS.pitch, 4);
        Assert.Equal(.1f, Desaturation);

        Tap("P1_Time");
        Host.Frames(30);
        Assert.Equal(1, GameTime.GTime);
        Assert.Equal(far.Mass, far.RB.mass, 3);
        Assert.Equal(10, far.RB.velocity.x, 3);
        Assert.Equal(1, Music.AS.pitch, 4);
        Assert.Equal(1, Desaturation);
    }

    [Fact]
    public void TimeEasesLinearlyOverHalfASecondSnapsNearTheAimAndStallsWhilePaused()
    {
        Launch();
        Tap("P1_Time");
        Host.Frames(10);
        // The easing runs linearly over 30 frames. After 10 frames time is 1 - 0.9 × 10/30 = 0.7,
        // and after 27 it is 0.19. The next step would give 0.16, but it is close enough to the
        // aim that time snaps to 0.1.
        Assert.Equal(1 - .9f * 10 / 30, GameTime.GTime, 4);
        Host.Frames(17);
        Assert.Equal(.19f, GameTime.GTime, 4);
        Host.Frame();
        Assert.Equal(.1f, GameTime.GTime);

        Tap("P1_Time");
        Host.Frames(5);
        // Escape pauses mid-ease, and the value holds for 60 frames. After unpausing, 30 frames
        // bring it back to 1.
        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        float paused = GameTime.GTime;
        Host.Frames(60);
        Assert.Equal(paused, GameTime.GTime);
        Assert.True(paused < .9f);
        Host.PressKey(KeyCode.Escape);
        Host.Frames(30);
        Assert.Equal(1, GameTime.GTime);
    }

    [Fact]
    public void SetTimeRescalesMotionAndMassFreezesAtZeroAndResumesAgainstTheTimeBeforeTheFreeze()
    {
        Launch();
        var s = Square(100, 50, 1);
        s.RB.velocity = new Vector2(10, 4);
        s.RB.angularVelocity = 30;

        GameTime.GTime = .5f;
        // At 0.5 the velocity and angular velocity halve and the body mass doubles.
        Assert.Equal(new Vector2(5, 2), s.RB.velocity);
        Assert.Equal(15, s.RB.angularVelocity, 4);
        Assert.Equal(s.Mass / .5f, s.RB.mass, 4);

        GameTime.GTime = 0;
        // At 0 the body turns kinematic with no motion. At 0.25 it moves again at a quarter of the
        // original (10, 4), giving (2.5, 1), and 7.5 for the spin.
        Assert.True(s.RB.isKinematic);
        Assert.Equal(Vector2.zero, s.RB.velocity);
        Assert.Equal(0, s.RB.angularVelocity);

        GameTime.GTime = .25f;
        Assert.False(s.RB.isKinematic);
        Assert.Equal(new Vector2(2.5f, 1), s.RB.velocity);
        Assert.Equal(7.5f, s.RB.angularVelocity, 4);
        // Resets the static GTime for later tests.
        GameTime.GTime = 1;
    }
}

/*
 * Checks pooled sounds. Pitch follows GameTime plus a random offset within the range passed in, a
 * finished clip leaves the active list and is deactivated, and at most 20 sounds stay listed, with
 * older ones fading out after removal.
 */
using System.Collections.Generic;
using EngineHost;
using UnityEngine;
using Xunit;

public class SoundTests : GameTest
{
    [Fact]
    public void PooledSoundsFollowGameTimeStopAtTheClipsEndAndTheOldestOfTwentyFadeOut()
    {
        Launch();
        var control = SoundControl.Control;
        Tap("P1_Time");
        Host.Frames(40);
        Assert.Equal(0.1f, GameTime.GTime);

        control.PlaySound(Vector3.zero, control.Dash, 0.8f, 0.05f);
        var dash = control.ActiveSounds[control.ActiveSounds.Count - 1];
        Host.Frame();
        Assert.InRange(dash.RandomPitch, -0.05f, 0.05f);
        // At GameTime 0.1 the pitch is 0.1 plus RandomPitch, which stays within the ±0.05 passed
        // to PlaySound.
        Assert.Equal(0.1f + dash.RandomPitch, dash.AS.pitch, 4);
        Host.Frames(24);
        Assert.DoesNotContain(dash, control.ActiveSounds);
        Assert.False(dash.gameObject.activeSelf);

        var players = new List<SoundPlayer>();
        for (int i = 0; i < 22; i++)
        {
            control.PlaySound(Vector3.zero, control.Music, 0.8f, 0);
            players.Add(control.ActiveSounds[control.ActiveSounds.Count - 1]);
            Assert.True(control.ActiveSounds.Count <= 20);
        }
        // After 22 plays only the last 20 remain listed. The oldest is still active at about half
        // its 0.8 volume after 75 frames, and inactive 76 frames later, while a listed one keeps
        // 0.8.
        Assert.Equal(players.GetRange(2, 20), control.ActiveSounds);
        var oldest = players[0];
        Host.Frames(75);
        Assert.True(oldest.gameObject.activeSelf);
        Assert.InRange(oldest.AS.volume, 0.35f, 0.45f);
        Host.Frames(76);
        Assert.False(oldest.gameObject.activeSelf);
        Assert.Equal(0.8f, players[2].AS.volume);
        // GTime is a static value, so it is reset here so that later tests start at normal speed.
        GameTime.GTime = 1;
    }
}

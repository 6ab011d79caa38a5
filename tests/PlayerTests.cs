/*
 * Drives the player through the host's axes and buttons and checks running, wall sliding, jumping,
 * dashing, grabbing and danger hits. Each test reads velocities, action points, the count of each
 * sound clip, the active pooled puffs and rings, and which shapes MeshGenerator still lists. The
 * Danger helper makes a 1-unit danger square on layer 12, and PiecesAround reports whether an area
 * now holds more than one shape.
 */
using System.Linq;
using EngineHost;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    /// <summary>The active objects of an FXControl pool ("PuffPool", "RingPool").</summary>
    internal static SmokePuff[] Playing(string pool) => PoolControl.Control.transform.Cast<Transform>()
        .Where(t => t.name == pool).SelectMany(t => t.Cast<Transform>())
        .Select(t => t.GetComponent<SmokePuff>()).Where(p => p.gameObject.activeSelf).ToArray();

    static int Sounds(AudioClip clip) => SoundControl.Control.ActiveSounds.Count(s => s.Sound == clip);

    /// <summary>
    /// More than one shape inside the box means the area was cut into pieces.
    /// </summary>
    static bool PiecesAround(Vector2 centre, float halfWidth, float halfHeight) => MeshGenerator.MG.Shapes.Count(s =>
        Mathf.Abs(s.transform.position.x - centre.x) < halfWidth && Mathf.Abs(s.transform.position.y - centre.y) < halfHeight) > 1;

    static Shape Danger(float x, float y)
    {
        var s = Square(x, y, 1);
        s.IsDanger = true;
        s.gameObject.layer = 12;
        return s;
    }

    [Fact]
    public void RunPushesDragsAndWallSlideSlowsTheFall()
    {
        Launch();
        var rb = Player.RB;
        Host.SetAxis("P1_Horizontal", 1);
        Host.Frame();
        // One frame at full axis gives 200 × 0.02 = 4. Letting go for one frame leaves 4 × 0.5 ×
        // 0.8 = 1.6.
        Assert.Equal(200 * .02f, rb.velocity.x, 4);
        Host.SetAxis("P1_Horizontal", 0);
        Host.Frame();
        Assert.Equal(200 * .02f * .5f * .8f, rb.velocity.x, 4);

        Player.transform.position = new Vector3(-50, 70, 0);
        // A 2-unit square just beside the player acts as a wall. A fall at -10 is unchanged until
        // the player pushes toward it, then halved to -5.
        Square(-49.5f, 69, 2);
        rb.velocity = new Vector2(0, -10);
        Host.Frame();
        Assert.Equal(-10, rb.velocity.y, 4);
        Host.SetAxis("P1_Horizontal", 1);
        Host.Frame();
        Assert.Equal(-5, rb.velocity.y, 4);
    }

    [Fact]
    public void JumpBlastsTheGroundOrWallAndSpendsPointsOnlyWhenTouching()
    {
        Launch();
        var ground = Physics2D.OverlapPoint(new Vector2(-50, 49), Player.WhatIsGround).GetComponent<Shape>();
        var near = Square(-38, 45, 1);
        var jump = SoundControl.Control.Jump;
        // A grounded jump removes the shape under the player, leaves several pieces around (-50,
        // 47), leaves 4 action points, and plays one jump sound and a puff at the player. The
        // square 12 units away is not moving yet.
        Tap("P1_Jump");
        Assert.DoesNotContain(ground, MeshGenerator.MG.Shapes);
        Assert.True(PiecesAround(new Vector2(-50, 47), 10, 2.5f));
        Assert.Equal(4, Player.ActionPoints);
        Assert.Equal(1, Sounds(jump));
        Assert.Contains(Playing("PuffPool"), p => p.transform.position == Player.transform.position);
        Assert.Equal(0, near.RB.velocity.x);

        Player.transform.position = new Vector3(-80, 80, 0);
        Host.Frames(7);
        // Seven frames later the nearby square has picked up rightward speed.
        Assert.True(near.RB.velocity.x > 0);
        // In mid-air the jump does nothing: the points and the jump-sound count stay the same.
        Tap("P1_Jump");
        Assert.Equal(4, Player.ActionPoints);
        Assert.Equal(1, Sounds(jump));

        var wall = Square(-79.5f, 79, 2);
        // One frame against a wall refills the points to 8. The wall jump then removes the wall
        // and spends 4 of them.
        Host.Frame();
        Assert.Equal(8, Player.ActionPoints);
        Tap("P1_Jump");
        Assert.DoesNotContain(wall, MeshGenerator.MG.Shapes);
        Assert.Equal(4, Player.ActionPoints);
        Assert.Equal(2, Sounds(jump));
    }

    [Fact]
    public void DashSnapsToEightDirectionsStopsShortOfABlockAndSlicesItsPath()
    {
        Launch();
        var crossed = Square(-48, 49.6f, 1);
        Square(-45.5f, 49.6f, 1);
        Host.SetAxis("P1_Horizontal", 1);
        Host.SetAxis("P1_Vertical", .2f);
        // Full right with a slight upward input dashes level. Each dash costs 4 points and plays a
        // ring at the start.
        Tap("P1_Dash");
        Assert.Equal(4, Player.ActionPoints);
        Assert.Equal(1, Sounds(SoundControl.Control.Dash));
        Assert.Contains(Playing("RingPool"), r => r.transform.position == new Vector3(-50, 50, 0));

        Host.Frames(60);
        // After 60 frames the player rests at (-46, 50), the left edge of the second 1-unit square
        // at -45.5. The first square, which the dash crossed, has been cut into pieces.
        Assert.Equal(-46, Player.transform.position.x, 3);
        Assert.Equal(50, Player.transform.position.y, 3);
        Assert.DoesNotContain(crossed, MeshGenerator.MG.Shapes);
        Assert.True(PiecesAround(new Vector2(-47.5f, 50), .5f, .5f));
    }

    [Fact]
    public void GrabTakesLightSafeShapesNearbyAndThrowsThemWithRecoil()
    {
        Launch();
        var ground = Physics2D.OverlapPoint(new Vector2(-50, 49), Player.WhatIsGround).gameObject;
        var a = Square(-47, 51, 1);
        var b = Square(-54, 52, 1);
        var danger = Danger(-51, 53);
        var beyond = Square(-41, 50, 4);
        Host.SetButton("P1_Action", true);
        Host.Frame();
        Host.SetAxis("P1_Horizontal", 1);
        Host.Frames(3);
        // While Action is held the two light squares close by move to layer 0 and are pulled
        // along. The danger square keeps layer 12, while the 4-unit square and the ground keep
        // layer 10.
        Assert.Equal(new[] { 0, 0, 12, 10, 10 }, new[] { a.gameObject, b.gameObject, danger.gameObject, beyond.gameObject, ground }.Select(g => g.layer));
        Assert.True(a.RB.velocity.x > 0 && b.RB.velocity.x > 0);

        // On release a grabbed square returns to layer 10 and both are thrown at 100. The player
        // recoils at minus the sum of their masses.
        Host.SetButton("P1_Action", false);
        Host.Frame();
        Assert.Equal(10, a.gameObject.layer);
        Assert.Equal(100, a.RB.velocity.x, 3);
        Assert.Equal(100, b.RB.velocity.x, 3);
        Assert.Equal(-(a.Mass + b.Mass), Player.RB.velocity.x, 3);
    }

    [Fact]
    public void DangerHitKnocksBackAndStunsButAPlainShapeDoesNot()
    {
        Launch();
        var rb = Player.RB;
        // A plain square's hit leaves the player still and plays no BadHit.
        Player.gameObject.SendMessage("OnCollisionEnter2D", Host.Collision(Square(-49.5f, 49.6f, 1).CLD, new Vector2(-49.5f, 50)));
        Assert.Equal(Vector2.zero, rb.velocity);
        Assert.Equal(0, Sounds(SoundControl.Control.BadHit));

        // Time is slowed to 0.1 first so the danger hit can be seen restoring it.
        Tap("P1_Time");
        Host.Frames(30);
        Assert.Equal(.1f, GameTime.GTime);
        float vx = rb.velocity.x;
        Player.gameObject.SendMessage("OnCollisionEnter2D", Host.Collision(Danger(-49.5f, 49.6f).CLD, new Vector2(-49.5f, 50)));
        // The danger hit takes 300 off x velocity, sets both GameTime and the time aim back to 1,
        // sets both drags to 1, plays BadHit and a puff in the danger material's colour.
        Assert.Equal(vx - 300, rb.velocity.x, 3);
        Assert.Equal(1, GameTime.GTime);
        Assert.Equal(1, GameControl.Control.TimeAim);
        Assert.Equal((1f, 1f), (Player.XDrag, Player.YDrag));
        Assert.Equal(1, Sounds(SoundControl.Control.BadHit));
        Assert.Contains(Playing("PuffPool"), p => p.MR.material.color == MeshGenerator.MG.DangerMaterial.color);
        Assert.Equal(1, rb.mass);

        // The mass stays 1 during the hit frame and is 10 from the next frame. After 126 frames in
        // all it is back to 1 with XDrag at 0.5.
        Host.Frame();
        Assert.Equal(10, rb.mass);
        Host.Frames(115);
        Assert.Equal(10, rb.mass);
        Host.Frames(10);
        Assert.Equal(1, rb.mass);
        Assert.Equal(.5f, Player.XDrag);
    }
}

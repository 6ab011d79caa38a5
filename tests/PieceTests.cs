/*
 * Exercises how pieces behave, covering impacts, lightning, special-stage makers and joints, a
 * walker, sprite animation, a logo, bullets, smoke puffs and fixed joints. Each test places shapes
 * through the GameTest helpers, steps the host frame by frame, and reads back the pools, sounds,
 * camera and physics state. The local helpers find the shape under a point, cut one shape with a
 * two-point line, list the active pooled components of a prefab, and fake an impact by setting a
 * downward velocity and then sending OnCollisionEnter2D. Pools are found as children of
 * PoolControl named after the prefab plus "Pool".
 */
using System.Linq;
using EngineHost;
using UnityEngine;
using Xunit;

public class PieceTests : GameTest
{
    /// <summary>
    /// Returns null instead of throwing when no collider on MeshGenerator's shape layers covers the
    /// point.
    /// </summary>
    static Shape At(float x, float y)
    {
        var col = Physics2D.OverlapPoint(new Vector2(x, y), MeshGenerator.MG.ShapeLayers);
        return col == null ? null : col.GetComponent<Shape>();
    }

    /// <summary>
    /// Cuts only the given shape, with the final flag false; in SliceTests that flag is the
    /// density-sensitive switch.
    /// </summary>
    static void Slice(Shape shape, float x1, float y1, float x2, float y2) =>
        MeshGenerator.MG.MeshSlicer.SliceMeshes(new[] { new Vector2(x1, y1), new Vector2(x2, y2) }, new[] { shape }, false);

    /// <summary>
    /// Searches only holders named prefab name plus "Pool" and drops inactive children, so an empty
    /// array means every object of that prefab is back in its pool.
    /// </summary>
    static T[] Active<T>(GameObject prefab) where T : Component => PoolControl.Control.transform.Cast<Transform>()
        .Where(h => h.name == prefab.name + "Pool").SelectMany(h => h.Cast<Transform>())
        .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<T>()).ToArray();

    /// <summary>
    /// The velocity is set before the message so the collision handler sees the impact speed; the
    /// callers vary only this downward speed to tell a soft hit from a hard one.
    /// </summary>
    static void Hit(Shape shape, Shape other, float speed, Vector2 point)
    {
        shape.RB.velocity = new Vector2(0, -speed);
        shape.gameObject.SendMessage("OnCollisionEnter2D", Host.Collision(other.CLD, point));
    }

    [Fact]
    public void HardImpactCutsAroundTheContactShakesTheCameraAndPlaysAShatter()
    {
        Launch();
        Shape top = Square(-105, 30, 10), bottom = Square(-105, 20, 10);
        Vector3 cam = Camera.main.transform.position;
        // At speed 3 the hit is soft: after three frames both squares are still active and the
        // camera has not moved.
        Hit(top, bottom, 3, new Vector2(-100, 30));
        Host.Frames(3);
        Assert.True(top.gameObject.activeSelf && bottom.gameObject.activeSelf);
        Assert.Equal(cam, Camera.main.transform.position);

        int sounds = SoundControl.Control.ActiveSounds.Count;
        // At speed 30 the hit plays one shatter at once and moves the camera on the next frame. By
        // 40 frames later both squares are inactive, at least three pieces lie within 15 units of
        // the contact, and the camera is back where it started.
        Hit(top, bottom, 30, new Vector2(-100, 30));
        Assert.Equal(sounds + 1, SoundControl.Control.ActiveSounds.Count);
        Assert.Contains(SoundControl.Control.ActiveSounds.Last().Sound, Prefabs.Shatters);
        Host.Frame();
        Assert.NotEqual(cam, Camera.main.transform.position);
        Host.Frames(40);
        Assert.False(top.gameObject.activeSelf || bottom.gameObject.activeSelf);
        Assert.True(MeshGenerator.MG.Shapes.Count(s => s.gameObject.activeSelf && Vector2.Distance(s.transform.position, new Vector2(-100, 30)) < 15) >= 3);
        Assert.Equal(cam, Camera.main.transform.position);
    }

    [Fact]
    public void LightningStrikesTheNearestElectricShapeOrGoesBackToThePool()
    {
        Launch();
        // With no electric shapes registered, pressing L leaves no bolt active.
        Host.PressKey(KeyCode.L);
        Host.Frame();
        Assert.Empty(Active<Lightning>(Prefabs.LightningPrefab));

        foreach (Shape s in new[] { Square(-55, 20, 10), Square(95, 20, 10) })
        {
            // A shape needs both the IsElectric flag and a place in AllElectric; with two
            // registered, two bolts come out.
            s.IsElectric = true;
            GameControl.Control.AllElectric.Add(s);
        }
        Host.PressKey(KeyCode.L);
        Host.Frame();
        var bolts = Active<Lightning>(Prefabs.LightningPrefab);
        Assert.Equal(2, bolts.Length);
        // Both bolts share the same spawn point and end offset, whichever shape each one belongs
        // to.
        Assert.All(bolts, b => Assert.Equal(new Vector3(-50, 200), b.transform.position));
        Assert.All(bolts, b => Assert.Equal(new Vector2(0, -175), b.LightEnd));
        Mesh drawn = bolts[0].GetComponent<MeshFilter>().mesh;
        Host.Frame();
        // The mesh read before the frame compares equal to null afterwards while a new one is
        // assigned, so each bolt rebuilds its mesh every frame.
        Assert.True(drawn == null && bolts[0].GetComponent<MeshFilter>().mesh != null);
        Shape ground = At(-50, 47);
        // The ground piece at (-50, 47) survives 80 frames but is gone by 95, yet a shape still
        // covers that point, so the strike cut the ground into new pieces instead of clearing it.
        Host.Frames(79);
        Assert.True(ground.gameObject.activeSelf);
        Host.Frames(15);
        Assert.False(ground.gameObject.activeSelf);
        Assert.NotNull(At(-50, 47));
        Assert.Equal(2, Active<Lightning>(Prefabs.LightningPrefab).Length);
        // The bolts stay active through the strike and return to the pool within another 60
        // frames.
        Host.Frames(60);
        Assert.Empty(Active<Lightning>(Prefabs.LightningPrefab));
    }

    // The special stage's pieces, centred on the floor's middle
    static Vector2 SpecialStage()
    {
        // The origin is read before GenerateSpecialStage runs: 40 units above TowerStageHeight
        // times TowerHeight, the floor's middle as the tower stands before the stage is added.
        var o = new Vector2(0, TowerControl.Control.TowerStageHeight * TowerControl.Control.TowerHeight + 40);
        TowerControl.Control.GenerateSpecialStage();
        // One frame lets the generated makers turn into shapes before callers probe for them.
        Host.Frame();
        return o;
    }

    [Fact]
    public void SliceableMakersTurnTheSpecialStageIntoShapes()
    {
        Launch();
        Vector2 o = SpecialStage();
        // Pieces are found by offset from the origin: the slab 20 below, the spikes 20 left, the
        // coil 20 right and the stone at the centre.
        Shape slab = At(o.x, o.y - 20), spikes = At(o.x - 20, o.y), coil = At(o.x + 20, o.y), stone = At(o.x, o.y);
        Assert.Equal(160, slab.Mass, 1);
        // The spikes are a danger shape on layer 12 using HitMechanics, while the slab is a safe
        // mineral on layer 10. The coil is the only entry in AllElectric.
        Assert.True(spikes.IsDanger && spikes.gameObject.layer == 12 && spikes.Hit == spikes.HitMechanics);
        Assert.Equal(new[] { coil }, GameControl.Control.AllElectric);
        Assert.True(slab.Hit == slab.HitMineral && stone.Hit == stone.HitMineral && !slab.IsDanger && slab.gameObject.layer == 10);
        Assert.Equal(64, stone.Mass, 1);
        Assert.Equal("Stone_Emissive", stone.MR.material.GetTexture("_Emissive").name);

        // A danger mesh keeps its own texture without a sprite; without a collider it makes nothing.
        foreach (bool collider in new[] { true, false })
        {
            var go = new GameObject("Hot");
            // The object stays inactive until mesh, material, collider and maker flag are all set.
            // Unity runs a component's Awake only once its object is active, so the maker starts
            // with everything in place.
            go.SetActive(false);
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(300, 0), new Vector3(300, 8), new Vector3(308, 8) }, uv = new[] { Vector2.zero, Vector2.up, new Vector2(1, 1) }, triangles = new[] { 0, 1, 2 } };
            go.AddComponent<MeshRenderer>().sharedMaterial = Prefabs.StoneMat;
            if (collider) go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(300, 0), new Vector2(300, 8), new Vector2(308, 8) };
            go.AddComponent<SliceableMaker>().IsDanger = true;
            go.SetActive(true);
        }
        Shape hot = At(302, 6);
        Assert.True(hot.IsDanger && hot.MR.material.mainTexture == Prefabs.StoneTex);
    }

    [Fact]
    public void SpecialStageJointsHoldPushAndCollect()
    {
        Launch(60);
        Vector2 o = SpecialStage();
        Shape slab = At(o.x, o.y - 20), spikes = At(o.x - 20, o.y), coil = At(o.x + 20, o.y), stone = At(o.x, o.y);
        // The spikes hold one plain AdaptiveJoint, and the slab holds one AdaptiveMultipleJoint
        // that the stone shares. The stone and the coil are each welded to the slab's body with a
        // FixedJoint2D.
        Assert.IsType<AdaptiveJoint>(Assert.Single(spikes.AJs));
        var frame = Assert.IsType<AdaptiveMultipleJoint>(Assert.Single(slab.AJs));
        Assert.Contains(frame, stone.AJs);
        Assert.Equal(slab.RB, stone.GetComponent<FixedJoint2D>().connectedBody);
        Assert.Equal(slab.RB, coil.GetComponent<FixedJoint2D>().connectedBody);

        float coilV = coil.RB.velocity.y, spikesV = spikes.RB.velocity.y;
        Host.Frames(30);
        // Over 30 frames the coil's change in vertical speed equals half the spikes' change, with
        // the same sign.
        Assert.Equal((spikes.RB.velocity.y - spikesV) / 2, coil.RB.velocity.y - coilV, 2);

        // A vertical cut at o.x + 5 splits the slab. The part left of it is a new shape that takes
        // over the shared frame joint, and one frame later the stone's only fixed joint points at
        // that part's body.
        Slice(slab, o.x + 5, o.y - 10, o.x + 5, o.y - 30);
        Shape left = At(o.x - 10, o.y - 20);
        Assert.NotEqual(slab, left);
        Assert.Contains(frame, left.AJs);
        Host.Frame();
        Assert.Equal(left.RB, Assert.Single(stone.gameObject.GetComponents<FixedJoint2D>()).connectedBody);

        // The cut coil's upper third holds on with the same thrust as before, half a pull upward.
        Slice(coil, o.x + 15, o.y + 1, o.x + 25, o.y + 1);
        Shape upper = At(o.x + 20, o.y + 2), lower = At(o.x + 20, o.y - 2);
        coilV = upper.RB.velocity.y;
        spikesV = spikes.RB.velocity.y;
        Host.Frames(30);
        // After the coil is cut, its upper part's change in vertical speed is minus half the
        // spikes' change, the opposite sign to before.
        Assert.Equal(-(spikes.RB.velocity.y - spikesV) / 2, upper.RB.velocity.y - coilV, 2);

        // References are taken before the shapes go, so the later checks can use Unity's
        // overloaded equality, which compares a destroyed object equal to null.
        var gem = stone.AJs.OfType<AdaptiveCollectable>().Single();
        var thruster = upper.AJs.OfType<AdaptiveThruster>().Single();
        MeshGenerator.MG.MeshSlicer.DestroyOneShape(upper);
        MeshGenerator.MG.MeshSlicer.DestroyOneShape(lower);
        // Destroying both coil pieces leaves the original coil's joint list empty.
        Assert.Empty(coil.AJs);
        MeshGenerator.MG.MeshSlicer.DestroyOneShape(stone);
        float d = Vector2.Distance(gem.transform.position, Player.transform.position);
        Host.Frame();
        // One frame after the stone is destroyed, the thruster and the frame joint are gone too.
        Assert.True(thruster == null && frame == null);
        Host.Frames(89);
        // The gem homes in on the player. By 90 frames it has closed more than 30% of the gap, by
        // 130 it is parented to the player, and by 170 it is destroyed.
        Assert.True(Vector2.Distance(gem.transform.position, Player.transform.position) < d * .7f);
        Host.Frames(40);
        Assert.Equal(Player.transform, gem.transform.parent);
        Host.Frames(40);
        Assert.True(gem == null);

        // A pickup that starts over empty space flies to the player at once.
        var stray = new GameObject("Stray");
        stray.transform.position = new Vector3(300, 300);
        var trail = stray.AddComponent<TrailRenderer>();
        stray.AddComponent<AdaptiveCollectable>();
        Host.Frames(2);
        // Two frames are enough for the trail to be enabled and the pickup to have moved.
        Assert.True(trail.enabled && stray.transform.position != new Vector3(300, 300));
    }

    [Fact]
    public void WalkerDrivesItsHingeMotorsAfterOneSecond()
    {
        Launch();
        // The body is found at (-60, 87) and its left leg at (-64, 82). The hips are sorted by x,
        // so index 0 is the left hip, the one joined to that leg.
        Shape body = At(-60, 87), leftLeg = At(-64, 82);
        var hips = body.AJs.Cast<AdaptiveHingeJoint>().OrderBy(j => j.transform.position.x).ToArray();
        Assert.Equal(2, hips.Length);
        Assert.Equal(leftLeg.RB, hips[0].HJ.connectedBody);
        Assert.False(hips[0].HJ.useMotor);
        // The motors are off at launch and both are on after 60 frames.
        Host.Frames(60);
        Assert.True(hips[0].HJ.useMotor && hips[1].HJ.useMotor);
        float speed = hips[0].HJ.motor.motorSpeed;
        // The left hip's speed tracks 30·sin(GClock), and the right hip runs opposite at 25/30 of
        // it; a left speed of 30 gives a right speed of -25. The later check shows the speed keeps
        // changing as the clock advances.
        Assert.Equal(Mathf.Sin(GameTime.GClock) * 30, speed, 0.5);
        Assert.Equal(-speed * 25 / 30, hips[1].HJ.motor.motorSpeed, 3);
        Host.Frames(30);
        Assert.NotEqual(speed, hips[0].HJ.motor.motorSpeed, 1);
    }

    [Fact]
    public void SpriteAnimationShowsEachFrameThenDestroysItsObject()
    {
        Launch();
        var go = new GameObject("Explosion");
        var sr = go.AddComponent<SpriteRenderer>();
        var anim = go.AddComponent<SpriteAnimation>();
        anim.AnimationFrames = Prefabs.Seals.Concat(Prefabs.Icons).ToArray();
        var shown = new System.Collections.Generic.List<Sprite>();
        // Samples at most 12 frames and stops once the object has destroyed itself; the list keeps
        // each distinct sprite in the order first seen.
        for (int i = 0; i < 12 && go != null; i++)
        {
            Host.Frame();
            if (go != null && !shown.Contains(sr.sprite)) shown.Add(sr.sprite);
        }
        // The sprites seen equal every animation frame but the first, because the first sample
        // already shows the second sprite; after the last sprite the object is destroyed.
        Assert.Equal(anim.AnimationFrames.Skip(1), shown);
        Assert.True(go == null);
    }

    [Fact]
    public void LogoBouncesBackToItsStartScale()
    {
        Launch();
        var go = new GameObject("Logo");
        go.transform.localScale = Vector3.one * 2;
        go.AddComponent<Logo>().SizeDestination = 1;
        float max = 0;
        // Tracks the largest x scale over 60 frames: the scale overshoots past 2.1, then settles
        // back at the starting 2 despite the SizeDestination of 1.
        for (int i = 0; i < 60; i++) { Host.Frame(); max = Mathf.Max(max, go.transform.localScale.x); }
        Assert.True(max > 2.1f);
        Assert.Equal(2, go.transform.localScale.x, 2);
    }

    [Fact]
    public void BulletIsTurnedByADashingPlayerAndPooledByAnythingElse()
    {
        Launch();
        var go = new GameObject("Bullet");
        var sr = go.AddComponent<SpriteRenderer>();
        go.AddComponent<Bullet>();
        Player.Dashing = true;
        Player.RB.velocity = new Vector2(0, 10);
        // Touched by a dashing player moving at (0, 10), the bullet takes the player's colour and
        // its right vector ends up at 45 degrees.
        go.SendMessage("OnTriggerEnter2D", Player.GetComponent<Collider2D>());
        Assert.Equal(Player.PlayerColor, sr.color);
        Vector3 right = go.transform.right;
        Assert.Equal(45, Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg, 3);
        // Touched again while standing still, it still sets off along its facing afterwards.
        go.SendMessage("OnTriggerEnter2D", Player.GetComponent<Collider2D>());
        Vector3 start = go.transform.position;
        Host.Frames(10);
        // The displacement over 10 frames points along the same 45 degrees as the facing.
        Vector3 moved = go.transform.position - start;
        Assert.Equal(45, Mathf.Atan2(moved.y, moved.x) * Mathf.Rad2Deg, 3);
        // Touching a ground shape's collider deactivates the bullet, putting it back in its pool.
        go.SendMessage("OnTriggerEnter2D", At(-50, 47).CLD);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void SmokePuffGrowsATenthThenGoesBackToThePool()
    {
        Launch();
        // The puff starts at scale 2. After 6 frames it is about a tenth larger, and by 14 frames
        // it is inactive with its scale at 2.15 to 2.2.
        FXControl.Control.CreatePuff(new Vector3(100, 100), 2, Color.red);
        var puff = Active<SmokePuff>(Prefabs.PuffPrefab).Single(p => p.transform.position == new Vector3(100, 100));
        Host.Frames(6);
        Assert.InRange(puff.transform.localScale.x, 2.05f, 2.15f);
        Host.Frames(8);
        Assert.False(puff.gameObject.activeSelf);
        Assert.InRange(puff.transform.localScale.x, 2.15f, 2.2f);
    }

    // Rules: a base piece's fixed joint, MinMassBeforDestroy half the piece's mass
    [Fact]
    public void FixedJointReattachesToTheHeavierPieceThenLetsGoOfALightOne()
    {
        Launch();
        Shape piece = At(-10, 15);
        var joint = Assert.IsType<AdaptiveFixedJoint>(Assert.Single(piece.AJs));
        Assert.Equal(new Vector2(-10, 15), (Vector2)joint.transform.position);
        // The joint sits at the piece's position, and its destroy threshold is half the piece's
        // mass.
        Assert.Equal(piece.Mass / 2, joint.MinMassBeforDestroy);

        // A vertical cut at x = -8 makes the part holding (-10, 15) a new shape. That shape takes
        // over the joint, becomes its HingeJoint2D's connected body, and the joint survives the
        // next frame.
        Slice(piece, -8, 25, -8, 5);
        Shape heavier = At(-10, 15);
        Assert.NotEqual(piece, heavier);
        Assert.Contains(joint, heavier.AJs);
        Assert.Equal(heavier.RB, joint.GetComponent<HingeJoint2D>().connectedBody);
        Host.Frame();
        Assert.False(joint == null);

        // A horizontal cut at y = 14 leaves the piece at (-10, 15) lighter than the threshold, so
        // the next frame destroys the joint.
        Slice(heavier, -25, 14, -5, 14);
        Assert.True(At(-10, 15).Mass < joint.MinMassBeforDestroy);
        Host.Frame();
        Assert.True(joint == null);
    }
}

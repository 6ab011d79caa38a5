// The game's assets and prefabs, built in code with the values their inspectors would hold.
// Art is blank: plain textures, sprites cut from them, silent clips with a length.
using EngineHost;
using UnityEngine;

public static class Prefabs
{
    /// <summary>
    /// Build fills every field here and replaces them on each call, so code that reads them must
    /// run after Build. Scenes.Register calls it before it registers the scene builders that use
    /// these fields.
    /// </summary>
    public static Material ShapeMat, DangerMat, ElectricMat, OutlineMat, PathMat, PlayerMat, LightMat, PuffMat, RingMat,
        LightningMat, TowerMat, SkyMat, StoneMat, WaterMat, WaterLightMat, WindMat, PostLightMat, PostDisplacementMat, LineMat;
    public static Texture2D BlockTex, StoneTex, TowerTex;
    public static Texture2D[] SkyTex;
    public static Sprite[] Seals, Icons;
    public static Sprite BestIcon;
    public static Mesh QuadMesh;
    public static AudioClip[] Shatters;
    public static AudioClip Jump, Dash, BadHit, Music;

    public static GameObject PlayerPrefab, ShapePrefab, OutScreenPrefab, SoundPlayerPrefab, PuffPrefab, RingPrefab, LightningPrefab,
        TowerBackgroundPrefab, LightPrefab, BackgroundPrefab, VehiclePrefab, SpecialStagePrefab, StagePrefab;
    public static GameObject[] BasePrefabs;

    /// <summary>
    /// This is the pivot at a sprite's middle, so each sprite made here is centred on its object's
    /// position.
    /// </summary>
    static readonly Vector2 Centre = new Vector2(0.5f, 0.5f);

    /// <summary>Makes every asset and prefab anew (after Host.Reset the old ones are gone).</summary>
    public static void Build()
    {
        // Textures come first because TowerMat and StoneMat take TowerTex and StoneTex, and Piece
        // cuts every block sprite from BlockTex.
        BlockTex = Tex("Blocks", 512, 512);
        StoneTex = Tex("Stone", 64, 64);
        TowerTex = Tex("TowerWall", 256, 256);
        SkyTex = new[] { Tex("SkyFar", 256, 128), Tex("SkyNear", 256, 128) };
        // Host holds this texture under that path only, and no field here keeps it.
        Host.RegisterResource("Textures/Stone_Emissive", Tex("Stone_Emissive", 64, 64));
        // The sheet is four 32-pixel cells across and two rows high, and the seals, icons and best
        // icon are cut from those cells.
        Texture2D icons = Tex("Icons", 128, 64);
        // At 32 pixels per unit, each 32-pixel seal is 1 unit across.
        Seals = new[] { Sprite.Create(icons, new Rect(0, 0, 32, 32), Centre, 32), Sprite.Create(icons, new Rect(32, 0, 32, 32), Centre, 32) };
        // At 16 pixels per unit, the same 32-pixel cells make icons 2 units across, twice a seal's
        // size.
        Icons = new[] { Sprite.Create(icons, new Rect(64, 0, 32, 32), Centre, 16), Sprite.Create(icons, new Rect(96, 0, 32, 32), Centre, 16) };
        BestIcon = Sprite.Create(icons, new Rect(0, 32, 32, 32), Centre, 16);

        // Materials come after the textures they use and before the prefabs, whose builders read
        // these fields.
        ShapeMat = Mat("Sprites/Default", new Color(0.85f, 0.85f, 0.8f));
        DangerMat = Mat("Sprites/Default", new Color(1f, 0.2f, 0.1f));
        ElectricMat = Mat("Sprites/Default", new Color(0.3f, 0.8f, 1f));
        OutlineMat = Mat("Unlit/Color", new Color(0.33f, 0.33f, 0.33f));
        PathMat = Mat("Unlit/Color", Color.white);
        PlayerMat = Mat("Unlit/Color", Color.white);
        LightMat = Mat("Sprites/Default", new Color(1f, 1f, 1f, 0.3f));
        PuffMat = Mat("Sprites/Default", Color.white);
        RingMat = Mat("Sprites/Default", Color.white);
        LightningMat = Mat("Sprites/Default", Color.white);
        // Mat sets mainTexture only when a texture is passed, so SkyMat gets none here.
        TowerMat = Mat("Unlit/Texture", Color.white, TowerTex);
        SkyMat = Mat("Unlit/Texture", Color.white);
        StoneMat = Mat("Unlit/Texture", Color.white, StoneTex);
        WaterMat = Mat("Sprites/Default", new Color(0.1f, 0.3f, 0.6f, 0.8f));
        WaterLightMat = Mat("Sprites/Default", new Color(0.4f, 0.7f, 1f, 0.3f));
        WindMat = Mat("Sprites/Default", new Color(1f, 1f, 1f, 0.2f));
        PostLightMat = Mat("Hidden/PostFXLight", Color.white);
        PostDisplacementMat = Mat("Hidden/PostFXDisplacement", Color.white);
        LineMat = Mat("Unlit/Color", new Color(1f, 0.9f, 0.2f));
        // The quad mesh is built before BuildActors because Quad gives this mesh to every
        // quad-based prefab.
        QuadMesh = MakeQuadMesh();

        // Each clip is made with a length in seconds; the music, for example, lasts 180.
        Shatters = new[] { Host.Clip("Shatter1", 0.8f), Host.Clip("Shatter2", 1.1f) };
        Jump = Host.Clip("Jump", 0.5f);
        Dash = Host.Clip("Dash", 0.4f);
        BadHit = Host.Clip("BadHit", 0.6f);
        Music = Host.Clip("Music", 180f);

        // Actors and level pieces are built last, once every material, sprite and clip they
        // reference exists.
        BuildActors();
        BuildLevelPieces();
    }

    static void BuildActors()
    {
        PlayerPrefab = Host.Prefab("Player", go =>
        {
            go.layer = (int)BlewLayers.Player;
            var rb = go.AddComponent<Rigidbody2D>();
            rb.mass = 1;
            rb.gravityScale = 1;
            // Box(1, 1) gives a 1 by 1 square with corners at ±0.5, which matches the unit
            // QuadMesh drawn by Display.
            go.AddComponent<PolygonCollider2D>().points = Box(1, 1);
            var pl = go.AddComponent<Player>();
            pl.RB = rb;
            pl.Display = Child(go, "Display");
            pl.MR = Quad(pl.Display, PlayerMat);
            GameObject seal = Child(go, "Seal");
            // The seal starts as the first of the two seals.
            seal.AddComponent<SpriteRenderer>().sprite = Seals[0];
            pl.Seal = seal.AddComponent<Logo>();
            // UIDisplay sits 1.5 units above the player's centre and DashDisplay 1.5 units below
            // it.
            pl.UIDisplay = Child(go, "UIDisplay", 0, 1.5f).AddComponent<Logo>();
            pl.DashDisplay = Child(go, "DashDisplay", 0, -1.5f).AddComponent<Logo>();
            GameObject light = Child(go, "Light");
            // Scaled by 12, the unit quad under this light covers 12 by 12 units.
            light.transform.localScale = new Vector3(12, 12, 1);
            Quad(light, LightMat);
            pl.Light = light.transform;
            pl.LightColor = new Color(1f, 0.95f, 0.8f, 0.3f);
            pl.OutlineDisplay = Quad(Child(go, "Outline"), OutlineMat);
            // Bits 10 and 12 make the mask 1024 + 4096 = 5120. Scenes uses the same bits for
            // MeshGenerator.ShapeLayers.
            pl.WhatIsGround = (1 << 10) | (1 << 12);
            // Curve(0, 1) rises from 0 to 1 across normalized time, and TimeBubbleCurve falls from
            // 1 to 0.
            pl.DashCurve = Curve(0, 1);
            pl.TimeBubbleCurve = Curve(1, 0);
            pl.StunTime = 2;
        });

        ShapePrefab = Host.Prefab("Shape", go =>
        {
            // Layer 10 is one of the two bits in the player's WhatIsGround mask.
            go.layer = 10;
            var shape = go.AddComponent<Shape>();
            // The Shape script gets the mesh, renderer, collider and body added to its own object,
            // and ShapeSelfScatter shares that same Rigidbody2D.
            shape.MF = go.AddComponent<MeshFilter>();
            shape.MR = go.AddComponent<MeshRenderer>();
            shape.MR.sharedMaterial = ShapeMat;
            shape.CLD = go.AddComponent<PolygonCollider2D>();
            shape.RB = go.AddComponent<Rigidbody2D>();
            shape.OutlineColor = new Color(0.2f, 0.2f, 0.25f);
            go.AddComponent<ShapeSelfScatter>().RB = shape.RB;
        });

        OutScreenPrefab = Host.Prefab("OutScreenUI", go =>
        {
            var ui = go.AddComponent<OutScreenUI>();
            ui.Lo = go.AddComponent<Logo>();
            // The icon sits 1.5 units right of the marker's origin and the distance text 3 units
            // right.
            ui.IconDisplay = Child(go, "Icon", 1.5f, 0).AddComponent<SpriteRenderer>();
            ui.DistanceTM = Child(go, "Distance", 3, 0).AddComponent<TextMesh>();
        });

        SoundPlayerPrefab = Host.Prefab("SoundPlayer", go =>
        {
            var sp = go.AddComponent<SoundPlayer>();
            sp.AS = go.AddComponent<AudioSource>();
        });

        // Puff and ring differ only in material and curve: the puff's curve starts at 0 and the
        // ring's at 0.2.
        PuffPrefab = Effect("Puff", PuffMat, Curve(0, 1));
        RingPrefab = Effect("Ring", RingMat, Curve(0.2f, 1));

        LightningPrefab = Host.Prefab("Lightning", go =>
        {
            var bolt = go.AddComponent<Lightning>();
            go.AddComponent<MeshRenderer>().sharedMaterial = LightningMat;
            // The MeshFilter gets no mesh here.
            go.AddComponent<MeshFilter>();
            bolt.MinLighPart = 5;
            bolt.LightColor = new Color(0.8f, 0.9f, 1f);
            bolt.TimeToHit = 1.5f;
            bolt.TimeToFade = 1f;
        });

        TowerBackgroundPrefab = Host.Prefab("TowerBackground", go => Quad(go, TowerMat));
        LightPrefab = Host.Prefab("Light", go =>
        {
            // This light is 15 by 15 units, a little larger than the player's own 12-unit light.
            go.transform.localScale = new Vector3(15, 15, 1);
            Quad(go, LightMat);
        });
        BackgroundPrefab = Host.Prefab("Background", go =>
        {
            // The sky quad is 400 by 250 units, far larger than the camera's 60-unit-tall view.
            go.transform.localScale = new Vector3(400, 250, 1);
            Quad(go, SkyMat);
        });
    }

    static void BuildLevelPieces()
    {
        // A walker: a body on two legs, one motor hinge per leg (hip on the body, knee on the leg).
        VehiclePrefab = Host.Prefab("Walker", go =>
        {
            // The 12 by 4 body, centred at y 7, spans y 5..9. Each 2 by 5 leg, centred at y 2.5,
            // spans 0..5, so the legs meet the body's underside at y 5.
            var walker = go.AddComponent<Walker>();
            Piece(go, "Body", 0, 7, 12, 4);
            Piece(go, "LeftLeg", -4, 2.5f, 2, 5);
            Piece(go, "RightLeg", 4, 2.5f, 2, 5);
            // Each hip sits at y 7.5 inside the body, and its anchor at (±4, 2) lies inside a leg.
            // Hinge turns that anchor into a local offset of (0, -5.5).
            walker.LeftJoints = new[] { Hinge(go, "LeftHip", -4, 7.5f, -4, 2) };
            walker.RightJoints = new[] { Hinge(go, "RightHip", 4, 7.5f, 4, 2) };
        });

        // Centred on its floor (TowerControl places it at the floor's middle); the floor spans -40..40.
        SpecialStagePrefab = Host.Prefab("SpecialStage", go =>
        {
            // At 40 wide, the slab spans x -20..20 and y -22..-18, below the spikes, stone and
            // coil at y 0.
            Piece(go, "Slab", 0, -20, 40, 4).ShapeMatter = SliceableMaker.ShapeType.Mineral;
            Piece(go, "Spikes", -20, 0, 6, 6).IsDanger = true;
            Piece(go, "Coil", 20, 0, 6, 6).IsElectric = true;
            // The stone is the only piece here drawn with a mesh instead of a sprite; it is 8 by 8
            // units at x 0.
            MeshPiece(go, "Stone", 0, 0, 8);
            Joint<AdaptiveJoint>(go, "Anchor", -20, 0);
            // The frame sits at (0, -20), and its children OnStone at local (0, 20) and OnCoil at
            // (20, 20) land at (0, 0) and (20, 0), the stone's and coil's centres.
            var frame = Joint<AdaptiveMultipleJoint>(go, "Frame", 0, -20);
            Child(frame.gameObject, "OnStone", 0, 20);
            Child(frame.gameObject, "OnCoil", 20, 20);
            Joint<AdaptiveThruster>(go, "Thruster", 20, 2);
            var gem = Joint<AdaptiveCollectable>(go, "Gem", 0, 2);
            // A half-second trail follows the gem.
            gem.gameObject.AddComponent<TrailRenderer>().time = 0.5f;
            gem.TowardPlayerMovementCurve = Curve(0, 1);
            // A bullet flying across the floor and a spark that plays once.
            GameObject bullet = Child(go, "Bullet", -30, 10);
            bullet.AddComponent<SpriteRenderer>().sprite = BestIcon;
            var bulletTrigger = bullet.AddComponent<PolygonCollider2D>();
            bulletTrigger.points = Box(1, 1);
            // As a trigger, the bullet's collider reports overlaps without pushing bodies.
            bulletTrigger.isTrigger = true;
            bullet.AddComponent<Bullet>();
            GameObject spark = Child(go, "Spark", 10, 10);
            spark.AddComponent<SpriteRenderer>();
            // The animation's frames are the two Icons sprites, and the SpriteRenderer starts with
            // no sprite.
            spark.AddComponent<SpriteAnimation>().AnimationFrames = Icons;
        });

        // Prefab floors, from the floor's base at the root; TowerControl.GenerateBase / GenerateStage().
        BasePrefabs = new[]
        {
            Host.Prefab("BaseArch", go =>
            {
                // Each floor is 5 thick and centred at 2.5, so it spans 0..5 above the base at the
                // root. Only the floors are marked IsFixed.
                Piece(go, "Floor", 0, 2.5f, 60, 5).IsFixed = true;
                // The pillars are 20 tall and centred at 15, so they span 5..25 on the floor. The
                // roof, centred at 27.5, spans 25..30 on top of them.
                Piece(go, "PillarL", -20, 15, 5, 20);
                Piece(go, "PillarR", 20, 15, 5, 20);
                Piece(go, "Roof", 0, 27.5f, 50, 5);
            }),
            Host.Prefab("BaseSteps", go =>
            {
                Piece(go, "Floor", 0, 2.5f, 70, 5).IsFixed = true;
                // StepL spans y 5..15 and StepR spans 5..25, both standing on the floor.
                Piece(go, "StepL", -15, 10, 10, 10);
                Piece(go, "StepR", 15, 15, 10, 20);
            }),
        };
        StagePrefab = Host.Prefab("StageLedges", go =>
        {
            // LedgeL spans y 17.5..22.5 and LedgeR 42.5..47.5. The spikes at y 50 span 47.5..52.5,
            // resting on LedgeR, and the column spans 50..80.
            Piece(go, "LedgeL", -20, 20, 30, 5);
            Piece(go, "LedgeR", 20, 45, 30, 5);
            Piece(go, "Column", 0, 65, 5, 30);
            Piece(go, "Spikes", 20, 50, 10, 5).IsDanger = true;
        });
    }

    /// <summary>A sprite-based sliceable piece of w x h units centred at (x, y) (world position when parent is null).</summary>
    public static SliceableMaker Piece(GameObject parent, string name, float x, float y, float w, float h)
    {
        GameObject go = Child(parent, name, x, y);
        go.AddComponent<PolygonCollider2D>().points = Box(w, h);
        // The rect is w*4 by h*4 pixels at 4 pixels per unit, so the sprite is w by h units like
        // the collider; a 60 by 5 floor takes 240 by 20 pixels. Sizes up to 128 units keep the
        // rect inside the 512-pixel BlockTex, and the largest used here is 70.
        go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(BlockTex, new Rect(0, 0, w * 4, h * 4), Centre, 4);
        // The maker is returned so callers can set its flags in one expression, as the stages do
        // with IsDanger and IsFixed.
        var maker = go.AddComponent<SliceableMaker>();
        maker.ShapeMaterial = ShapeMat;
        return maker;
    }

    static void MeshPiece(GameObject parent, string name, float x, float y, float size)
    {
        GameObject go = Child(parent, name, x, y);
        // Half the size gives the corners: size 8 puts them at ±4, the same square that Box(8, 8)
        // gives the collider.
        float h = size / 2;
        // Each call makes its own mesh, with the same vertex order and triangles as MakeQuadMesh.
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-h, -h), new Vector3(-h, h), new Vector3(h, h), new Vector3(h, -h) },
            uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 },
        };
        go.AddComponent<MeshRenderer>().sharedMaterial = StoneMat;
        go.AddComponent<PolygonCollider2D>().points = Box(size, size);
        var maker = go.AddComponent<SliceableMaker>();
        maker.ShapeMaterial = ShapeMat;
        maker.ShapeMatter = SliceableMaker.ShapeType.Mineral;
    }

    static AdaptiveHingeJoint Hinge(GameObject parent, string name, float x, float y, float anchorX, float anchorY)
    {
        GameObject go = Child(parent, name, x, y);
        // The anchor is placed in the joint's space, so subtracting the joint's position puts it
        // at (anchorX, anchorY) in the parent's space.
        Child(go, "Anchor", anchorX - x, anchorY - y);
        return go.AddComponent<AdaptiveHingeJoint>();
    }

    /// <summary>
    /// The type parameter picks which AdaptiveJoint component goes on the new child.
    /// </summary>
    static T Joint<T>(GameObject parent, string name, float x, float y) where T : AdaptiveJoint
        => Child(parent, name, x, y).AddComponent<T>();

    static GameObject Effect(string name, Material mat, AnimationCurve curve) => Host.Prefab(name, go =>
    {
        var puff = go.AddComponent<SmokePuff>();
        puff.MR = Quad(go, mat);
        puff.AnmCurve = curve;
    });

    /// <summary>
    /// x and y are local to the parent, or world coordinates when parent is null; z is always 0.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        // Passing false keeps the object's local values, so the localPosition set next is relative
        // to the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>Adds a MeshFilter holding the unit quad and a MeshRenderer with the material.</summary>
    public static MeshRenderer Quad(GameObject go, Material mat)
    {
        // Every quad shares the one QuadMesh, so each object's scale alone sets its size.
        go.AddComponent<MeshFilter>().sharedMesh = QuadMesh;
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        return mr;
    }

    /// <summary>
    /// The corners run bottom-left, top-left, top-right, bottom-right around the origin; Box(2, 4)
    /// gives (-1, -2), (-1, 2), (1, 2), (1, -2).
    /// </summary>
    public static Vector2[] Box(float w, float h) => new[]
    {
        new Vector2(-w / 2, -h / 2), new Vector2(-w / 2, h / 2), new Vector2(w / 2, h / 2), new Vector2(w / 2, -h / 2),
    };

    /// <summary>
    /// The curve has two keys at times 0 and 1 with flat tangents, so its value eases from the
    /// first number to the second.
    /// </summary>
    public static AnimationCurve Curve(float from, float to) => new AnimationCurve(new Keyframe(0, from), new Keyframe(1, to));

    public static Material Mat(string shader, Color color, Texture texture = null)
    {
        // Shader.Find looks the shader up by name. The colour is set on every material, and the
        // texture only when one is given.
        var mat = new Material(Shader.Find(shader));
        mat.color = color;
        if (texture != null) mat.mainTexture = texture;
        return mat;
    }

    static Texture2D Tex(string name, int w, int h)
    {
        // Only the size and the name are set.
        var tex = new Texture2D(w, h);
        tex.name = name;
        return tex;
    }

    static Mesh MakeQuadMesh()
    {
        var mesh = new Mesh();
        // These are the same corners as Box(1, 1), so the quad is 1 by 1 unit. Triangles 0-1-2 and
        // 0-2-3 split it along the bottom-left to top-right diagonal, clockwise as seen from the
        // cameras at z -10, which Unity draws as front-facing.
        mesh.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        // Normals and bounds are computed after the vertices and triangles are set.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}

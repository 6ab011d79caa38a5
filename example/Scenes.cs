// The game's two scenes, built in code as the editor's scene files would hold them.
using EngineHost;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Register pairs each scene name with its builder, and Game.Setup starts MainMenu by that name.
/// Each builder makes its scene's objects from the Prefabs fields.
/// </summary>
public static class Scenes
{
    /// <summary>The score board's address (Highscores.WebURL), ending with "/".</summary>
    public static string BoardURL = "http://127.0.0.1:5080/";

    /// <summary>The main menu's script, whose methods the menu's buttons call.</summary>
    public static MainMenu Menu;

    /// <summary>Builds the assets and prefabs and registers both scenes' builders.</summary>
    public static void Register()
    {
        // Prefabs.Build runs before the builders are registered because both builders read its
        // fields.
        Prefabs.Build();
        Host.RegisterScene("MainMenu", BuildMainMenu);
        Host.RegisterScene("PlatformHell", BuildPlatformHell);
    }

    public static void BuildMainMenu()
    {
        MainCamera(new Vector3(0, 0, -10));
        // Menu is replaced each time the menu is built, so Game.Click reaches the current scene's
        // MainMenu.
        Menu = new GameObject("MainMenu").AddComponent<MainMenu>();
        GameObject canvas = new GameObject("Canvas");
        // The three labels are Text components on children of the Canvas object; the menu's
        // actions go through Menu, not through them.
        Label(canvas, "Title", "PLATFORM HELL");
        Label(canvas, "Play", "Play");
        Label(canvas, "Exit", "Exit");
    }

    public static void BuildPlatformHell()
    {
        // The main camera comes first: Camera.main is the first enabled camera.
        GameObject cameraObject = MainCamera(new Vector3(0, 20, -10));
        // CameraMove and PostEffect sit on the camera object, and PostEffect gets both post
        // materials.
        var cameraMove = cameraObject.AddComponent<CameraMove>();
        var post = cameraObject.AddComponent<PostEffect>();
        post.PostFXLight = Prefabs.PostLightMat;
        post.PostFXDisplacement = Prefabs.PostDisplacementMat;

        // All managers are children of this one root, each on its own named object.
        GameObject managers = new GameObject("Managers");
        Manager<PoolControl>(managers, "PoolControl");

        var generator = Manager<MeshGenerator>(managers, "MeshGenerator");
        // The slicer lives on the generator's object, and both get the same path material.
        var slicer = generator.gameObject.AddComponent<SliceMesh>();
        generator.MeshSlicer = slicer;
        generator.PathMaterial = Prefabs.PathMat;
        generator.ShapeMaterial = Prefabs.ShapeMat;
        generator.DangerMaterial = Prefabs.DangerMat;
        generator.ElectricMaterial = Prefabs.ElectricMat;
        generator.OutlineMaterial = Prefabs.OutlineMat;
        generator.PathWidth = 0.3f;
        // A new default PhysicsMaterial2D is made each time this scene is built.
        generator.ShapePhMat = new PhysicsMaterial2D();
        // The mask sets bits 10 and 12 (1024 + 4096 = 5120). DangerLayer is bit 12 alone, 4096,
        // and the player's WhatIsGround uses the same two bits.
        generator.ShapeLayers = (1 << 10) | (1 << 12);
        generator.DangerLayer = 1 << 12;
        generator.ShapePrefab = Prefabs.ShapePrefab;
        generator.MinimalSize = 0.1f;
        slicer.PathMaterial = Prefabs.PathMat;
        slicer.LineResolution = 0.5f;
        slicer.MeshResolution = 0.5f;

        var sound = Manager<SoundControl>(managers, "SoundControl");
        sound.SoundPlayerPrefab = Prefabs.SoundPlayerPrefab;
        sound.Shatters = Prefabs.Shatters;
        sound.Jump = Prefabs.Jump;
        sound.Dash = Prefabs.Dash;
        sound.BadHit = Prefabs.BadHit;
        sound.Music = Prefabs.Music;

        var fx = Manager<FXControl>(managers, "FXControl");
        fx.PuffPrefab = Prefabs.PuffPrefab;
        fx.RingPrefab = Prefabs.RingPrefab;

        var weather = Manager<WeatherControl>(managers, "WeatherControl");
        weather.MainColors = new[] { new Color(0.1f, 0.1f, 0.25f), new Color(0.5f, 0.3f, 0.5f), new Color(1f, 0.6f, 0.4f) };
        weather.SecondaryColors = new[] { new Color(0.05f, 0.05f, 0.1f), new Color(0.3f, 0.2f, 0.4f) };
        weather.BackgroundTextures = Prefabs.SkyTex;
        weather.BackgroundPrefab = Prefabs.BackgroundPrefab;
        weather.LightningPrefab = Prefabs.LightningPrefab;
        weather.WindMat = Prefabs.WindMat;
        // A second orthographic camera sits under the weather manager, with the same half-height
        // of 30 as the main camera.
        weather.LightCamera = Prefabs.Child(weather.gameObject, "LightCamera").AddComponent<Camera>();
        weather.LightCamera.orthographic = true;
        weather.LightCamera.orthographicSize = 30;

        var tower = Manager<TowerControl>(managers, "TowerControl");
        tower.UnitSize = 5;
        tower.Chamfer = 0.5f;
        tower.TowerBases = Prefabs.BasePrefabs;
        // The stage, special stage and vehicle arrays each hold the one prefab Prefabs builds.
        tower.TowerStages = new[] { Prefabs.StagePrefab };
        tower.SpecialStagePrefab = new[] { Prefabs.SpecialStagePrefab };
        tower.TowerBackgroundPrefab = Prefabs.TowerBackgroundPrefab;
        tower.LightPrefab = Prefabs.LightPrefab;
        tower.TowerBackGroundTexture = Prefabs.TowerTex;
        tower.VehiculePrefabs = new[] { Prefabs.VehiclePrefab };
        tower.LightColors = new[] { new Color(1f, 0.3f, 0.2f), new Color(1f, 0.8f, 0.3f) };

        // A trailing "/" is added when missing, so "board" becomes "board/"; a URL already ending
        // in "/" is kept as it is.
        Manager<Highscores>(managers, "Highscores").WebURL = BoardURL.EndsWith("/") ? BoardURL : BoardURL + "/";

        // GameControl is linked to the CameraMove built at the top, and further down to the water,
        // best line and screens as they are made.
        var game = Manager<GameControl>(managers, "GameControl");
        game.PlayerColors = new[] { new Color(1f, 0.35f, 0.3f), new Color(0.3f, 0.6f, 1f) };
        game.PlayerSeals = Prefabs.Seals;
        game.PlayerIcons = Prefabs.Icons;
        game.CM = cameraMove;
        game.PlayerPrefab = Prefabs.PlayerPrefab;
        game.OutScreenPrefab = Prefabs.OutScreenPrefab;
        game.OffScreenScoreIcon = Prefabs.BestIcon;
        game.Gravity = 9.81f;

        // The water: its first light sets its width; it starts 60 under the camera.
        GameObject waterObject = new GameObject("Water");
        waterObject.layer = 4;
        // The camera starts at y 20, so the water starts at y -40.
        waterObject.transform.position = new Vector3(0, cameraObject.transform.position.y - 60, 0);
        waterObject.AddComponent<MeshRenderer>().sharedMaterial = Prefabs.WaterMat;
        waterObject.AddComponent<MeshFilter>();
        waterObject.AddComponent<LineRenderer>().sharedMaterial = Prefabs.LineMat;
        var waterTrigger = waterObject.AddComponent<PolygonCollider2D>();
        waterTrigger.isTrigger = true;
        // In the water's own space, the trigger spans x -100..100 from y 0 down to y -200, so it
        // moves with the water.
        waterTrigger.points = new[] { new Vector2(-100, -200), new Vector2(-100, 0), new Vector2(100, 0), new Vector2(100, -200) };
        var water = waterObject.AddComponent<Water>();
        water.WaterPointNbr = 20;
        water.WaveMaxHeight = 2;
        water.WaterSpeed = 1;
        water.WaterDisipation = 0.05f;
        water.LightColor = new Color(0.4f, 0.7f, 1f, 0.5f);
        GameObject surfaceLight = Prefabs.Child(waterObject, "SurfaceLight");
        // The surface light is a 200 by 4 quad at local y 0. The deep light, centred 50 below, is
        // 200 by 100, so it spans local y 0 down to -100.
        surfaceLight.transform.localScale = new Vector3(200, 4, 1);
        GameObject deepLight = Prefabs.Child(waterObject, "DeepLight", 0, -50);
        deepLight.transform.localScale = new Vector3(200, 100, 1);
        water.Light = new[] { WaterLight(surfaceLight), WaterLight(deepLight) };
        game.WaterControl = water;

        // The best-height line and its score, in the world.
        GameObject bestLine = new GameObject("BestLine");
        // The line is the unit quad stretched to 200 by 0.2 units. The score text sits 30 left of
        // the line's origin and 1.5 above it.
        Prefabs.Quad(Prefabs.Child(bestLine, "Line"), Prefabs.LineMat).transform.localScale = new Vector3(200, 0.2f, 1);
        game.CurrentBestLine = bestLine;
        game.CurrentBestScore = Prefabs.Child(bestLine, "BestScore", -30, 1.5f).AddComponent<TextMesh>();

        // The screen UI: pause and death screens, hidden until the game shows them.
        GameObject canvas = new GameObject("Canvas");
        game.ScreenPause = Prefabs.Child(canvas, "ScreenPause");
        Label(game.ScreenPause, "PauseTitle", "PAUSE");
        game.ScreenDeath = Prefabs.Child(canvas, "ScreenDeath");
        Label(game.ScreenDeath, "DeathTitle", "YOU DROWNED");
        game.PersonalBest = Label(game.ScreenDeath, "PersonalBest", "");
        var monicker = Prefabs.Child(game.ScreenDeath, "Monicker").AddComponent<InputField>();
        monicker.placeholder = Label(monicker.gameObject, "Placeholder", "Enter your nickname...");
        game.Monicker = monicker;
        // Both screens are switched off after their content is added; Game.Status reports whether
        // each one is active.
        game.ScreenPause.SetActive(false);
        game.ScreenDeath.SetActive(false);

        // The ground under the player's spawn point (-50, camera y + 30): top edge at 49.5.
        Prefabs.Piece(null, "Ground", -50, 47, 20, 5).ShapeMatter = SliceableMaker.ShapeType.Mineral;
    }

    static GameObject MainCamera(Vector3 position)
    {
        GameObject go = new GameObject("Main Camera");
        // The MainCamera tag is what Camera.main looks for.
        go.tag = "MainCamera";
        go.transform.position = position;
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        // A half-height of 30 gives a view 60 units tall. At the 1920 by 1080 screen set in
        // Game.Setup, it is about 106.7 units wide.
        cam.orthographicSize = 30;
        cam.backgroundColor = new Color(0.1f, 0.1f, 0.2f);
        return go;
    }

    /// <summary>
    /// Each manager gets its own child of root with the given name, and T is added to it.
    /// </summary>
    static T Manager<T>(GameObject root, string name) where T : Component
        => Prefabs.Child(root, name).AddComponent<T>();

    static Transform WaterLight(GameObject go)
    {
        // The light uses the shared unit quad, so its size comes from the scale set on the object
        // before this call.
        Prefabs.Quad(go, Prefabs.WaterLightMat);
        return go.transform;
    }

    /// <summary>
    /// The Text is returned so callers can keep it, as they do with PersonalBest and the input
    /// field's placeholder.
    /// </summary>
    static Text Label(GameObject parent, string name, string text)
    {
        var label = Prefabs.Child(parent, name).AddComponent<Text>();
        label.text = text;
        return label;
    }
}

/*
 * Drives the level end to end through the engine host. Each test launches the game from the menu,
 * moves the player by setting its position, steps frames and checks the tower, water, saved prefs,
 * pause and death screens and off-screen markers. The helpers find a shape under a world point,
 * read water surface heights and drown the player. Positions assume floors 80 units apart and
 * stage grids of 16 by 16 cells, each 5 units wide. The base class resets the static engine state
 * around each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests : GameTest
{
    static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    /// <summary>
    /// Gives null when no collider on the generator's shape layers covers the point, or when that
    /// collider's object has no Shape.
    /// </summary>
    static Shape At(float x, float y) => Physics2D.OverlapPoint(new Vector2(x, y), MeshGenerator.MG.ShapeLayers)?.GetComponent<Shape>();

    /// <summary>
    /// Keeps the y of every other vertex, starting at index 0. The tests treat these as the water's
    /// surface heights.
    /// </summary>
    static float[] Surface(Mesh mesh) => mesh.vertices.Where((v, i) => i % 2 == 0).Select(v => v.y).ToArray();

    /// <summary>
    /// Puts the player 5 below the water line and runs 70 frames. The water test shows death after
    /// 56 such frames and the death screen within 10 more, so 70 covers both.
    /// </summary>
    static void Drown() { Player.transform.position = new Vector3(-50, GameControl.Control.WaterControl.transform.position.y - 5); Host.Frames(70); }

    [Fact]
    public void LevelStartRestoresPrefsAndBuildsPlayerTowerMusicWeatherAndWater()
    {
        // Written before Launch, so level start reads them: 77 becomes the best line's height and
        // Bob the name shown.
        PlayerPrefs.SetFloat("BestHeight", 77);
        PlayerPrefs.SetString("Monicker", "Bob");
        var game = Launch();
        Assert.Equal(new Vector2(-50, 50), (Vector2)Player.transform.position);
        Assert.NotNull(At(-50, 49));
        Assert.Equal(77, game.CurrentBestLine.transform.position.y);
        Assert.Equal("Bob", game.Monicker.text);
        var targets = All<OutScreenUI>().Select(m => m.Target).ToList();
        Assert.Contains(Player.transform, targets);
        Assert.Contains(game.CurrentBestLine.transform, targets);

        // The tower is taken as the shapes within 40 of x 0. Each has exactly one
        // AdaptiveFixedJoint whose HingeJoint2D holds the shape's own body, and its first floor
        // (below y 80) has as many shapes as BaseStage has blocks.
        var tower = MeshGenerator.MG.Shapes.Where(s => Mathf.Abs(s.transform.position.x) < 40).ToList();
        Assert.All(tower, s => Assert.Equal(s.RB, s.AJs.OfType<AdaptiveFixedJoint>().Single().GetComponent<HingeJoint2D>().connectedBody));
        Assert.Equal(TowerControl.Control.BaseStage.Length, tower.Count(s => s.transform.position.y < 80));
        Assert.Contains(tower, s => s.gameObject.layer == 12);
        Assert.All(tower, s => Assert.Equal(s.gameObject.layer == 12 ? 1 : 0, s.AJs[0].transform.childCount));

        Assert.Contains(All<AudioSource>(), a => a.clip == SoundControl.Control.Music && a.loop && a.isPlaying);
        var weather = WeatherControl.Control;
        Texture2D lut = weather.MainColorLUT;
        // A 256 by 1 gradient: pixel 128 is exactly MainColors[1], and pixel 64 lies halfway
        // between colours 0 and 1.
        Assert.Equal((256, 1), (lut.width, lut.height));
        Assert.Equal(weather.MainColors[1], lut.GetPixel(128, 0));
        Assert.Equal(Color.Lerp(weather.MainColors[0], weather.MainColors[1], .5f), lut.GetPixel(64, 0));
        Assert.Equal(weather.BackgroundTextures, weather.BackgroundMRs.Select(mr => mr.material.mainTexture));
        // The water mesh has two vertices per water point.
        Assert.Equal(2 * game.WaterControl.WaterPointNbr, game.WaterControl.GetComponent<MeshFilter>().mesh.vertexCount);
    }

    [Fact]
    public void ClimbingAddsTwoFloorsAtATimeWithVehiclesAndASpecialStageEveryFifth()
    {
        var game = Launch();
        var tower = TowerControl.Control;
        // Moving the player to y 700 adds floors two per frame: 3 becomes 5 after one frame, then
        // 11 after five more.
        Assert.Equal(3, tower.TowerHeight);
        Player.transform.position = new Vector3(-50, 700);
        Host.Frame();
        Assert.Equal(5, tower.TowerHeight);
        Host.Frames(5);
        Assert.Equal(11, tower.TowerHeight);
        // Electric stages sit at floors 5 and 10, the multiples of 5.
        Assert.Equal(new[] { 5, 10 }, game.AllElectric.Select(s => (int)(s.transform.position.y / 80)));
        for (int f = 0; f < 11; f++)
            Assert.Equal(f % 5 != 0, At(f % 2 == 0 ? 60 : -60, 80 * f + 7) != null);
        Assert.Equal(8, All<Walker>().Length);
    }

    [Fact]
    public void EscapeOrStartPausesAndResumesUnlessDead()
    {
        var game = Launch();
        Host.PressKey(KeyCode.Escape);
        Host.Frame();
        // Escape pauses by setting timeScale to 0 and showing the pause screen. The water then
        // stays still for 30 frames.
        Assert.Equal((0f, true), (Time.timeScale, game.ScreenPause.activeSelf));
        float water = game.WaterControl.transform.position.y;
        Host.Frames(30);
        Assert.Equal(water, game.WaterControl.transform.position.y);
        Tap("Start");
        Assert.Equal((1f, false), (Time.timeScale, game.ScreenPause.activeSelf));
        Drown();
        // Once the player is dead, Escape followed by Start leaves the game unpaused, with
        // timeScale 1 and no pause screen.
        Host.PressKey(KeyCode.Escape);
        Tap("Start");
        Assert.Equal((1f, false), (Time.timeScale, game.ScreenPause.activeSelf));
    }

    [Fact]
    public void BestHeightFollowsThePlayerAndIsSavedOnQuitAndDeath()
    {
        string file = Path.GetTempFileName();
        // The file name is kept but the file is removed, so PlayerPrefs open empty and the best
        // height starts at the spawn height of 50.
        File.Delete(file);
        Host.Reset();
        Game.Setup(file, "http://127.0.0.1:9/", 1);
        var game = Launch();
        Assert.Equal(50, game.BestHeight);
        Player.transform.position = new Vector3(-50, 150.4f);
        Host.Frame();
        Assert.Equal(150.4f, game.CurrentBestLine.transform.position.y);
        // The texts round 150.4 down to 150, while the best line keeps the exact 150.4.
        Assert.Equal("Best : 150", game.CurrentBestScore.text);
        Assert.Equal("Your best height is 150 !", game.PersonalBest.text);
        // Quitting saves the best height, so the next setup on the same file starts from 150.4.
        Application.Quit();

        Host.Reset();
        Game.Setup(file, "http://127.0.0.1:9/", 1);
        game = Launch();
        Assert.Equal(150.4f, game.BestHeight);
        Player.transform.position = new Vector3(-50, 200);
        Host.Frame();
        // Dying at 200 saves the new best, which is then read back as 200.
        Drown();
        Host.PlayerPrefsFile = file;
        Assert.Equal(200, PlayerPrefs.GetFloat("BestHeight"));
        File.Delete(file);
    }

    [Fact]
    public void WaterSplashesDrownsKillsRisesWithGameTimeWavesAndLifts()
    {
        var game = Launch();
        Water water = game.WaterControl;
        Mesh mesh = water.GetComponent<MeshFilter>().mesh;
        float y = water.transform.position.y, low = Surface(mesh).Min();
        // A fast fall of 1000 down makes a strong splash.
        Player.RB.velocity = new Vector2(0, -1000);
        // The splash spreads a point a frame: of two fresh copies, only the splashed one's
        // neighbours move apart from the calm one's, not the points past them.
        Water calm = Object.Instantiate(water), splashed = Object.Instantiate(water);
        water.SendMessage("OnTriggerEnter2D", Player.GetComponent<Collider2D>());
        splashed.SendMessage("OnTriggerEnter2D", Player.GetComponent<Collider2D>());
        Host.Frame();
        float[] still = Surface(calm.GetComponent<MeshFilter>().mesh), waved = Surface(splashed.GetComponent<MeshFilter>().mesh);
        Assert.True(waved[6] < still[6] && waved[4] < still[4]);
        Assert.Equal(still[7], waved[7]);
        Host.Frame();
        // After a second frame, the original water's lowest point is more than 1 below where it
        // was before the splash.
        Assert.True(Surface(mesh).Min() < low - 1);
        Object.Destroy(calm.gameObject);
        Object.Destroy(splashed.gameObject);

        // A square 150 below the surface does not survive until the death screen.
        Shape sunk = Square(0, y - 150, 2);
        // A player 3.5 below the surface is still alive after a frame. At 5 below, the player is
        // gone after 56 frames.
        Player.transform.position = new Vector3(-50, y - 3.5f);
        Host.Frame();
        Assert.True(game.PLs[0] != null);
        Player.transform.position = new Vector3(-50, y - 5);
        Host.Frames(56);
        Assert.True(game.PLs[0] == null);
        Assert.False(game.ScreenDeath.activeSelf);
        Host.Frames(10);
        Assert.True(game.ScreenDeath.activeSelf);
        Assert.DoesNotContain(sunk, MeshGenerator.MG.Shapes);
        // Sixty-nine frames have run since y was read (2 + 1 + 56 + 10), so the water rose 1 unit
        // per 60 frames.
        Assert.Equal(y + 69 / 60f, water.transform.position.y, 3);

        // The surface heights stay within 10 of 0, so they are relative to the water's position.
        Assert.InRange(Surface(mesh).Max(Mathf.Abs), 0, 10);
        // A 10-unit square whose bottom is 6 below the surface gets an upward velocity within one
        // frame.
        Shape floating = Square(0, water.transform.position.y - 6, 10);
        Host.Frame();
        Assert.True(floating.RB.velocity.y > 0);

        // After P1_Time is tapped and 40 frames are left to pass, 60 frames raise the water by 0.1
        // instead of 1.
        Tap("P1_Time");
        Host.Frames(40);
        y = water.transform.position.y;
        Host.Frames(60);
        Assert.Equal(y + .1f, water.transform.position.y, 3);
    }

    [Fact]
    public void DeathScreenRestartsAndGoesToTheMenuAgainAndAgain()
    {
        var game = Launch();
        for (int i = 0; i < 2; i++)
        {
            Player old = Player;
            Player.transform.position = new Vector3(-50, 300);
            Host.Frames(3);
            Drown();
            game.RestartLevel();
            Host.Frames(3);
            game = GameControl.Control;
            // The old player compares equal to null, as a destroyed object does in Unity. The
            // restart respawns at (-50, 50), rebuilds 3 floors and leaves BaseStage plus 32 shapes
            // near the centre.
            Assert.True(old == null);
            Assert.Equal(new Vector2(-50, 50), (Vector2)Player.transform.position);
            Assert.Equal(3, TowerControl.Control.TowerHeight);
            Assert.Equal(TowerControl.Control.BaseStage.Length + 32, MeshGenerator.MG.Shapes.Count(s => Mathf.Abs(s.transform.position.x) < 40));
            Assert.False(game.ScreenDeath.activeSelf || game.IsPlayersDead);
        }
        Drown();
        game.GoToMainMenu();
        // The scene change takes effect at the end of the frame, so one frame is enough before
        // checking MainMenu.
        Host.Frame();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector2(-50, 50), (Vector2)Launch().PLs[0].transform.position);
    }

    [Fact]
    public void OffScreenMarkerPointsAtItsTargetFromTheEdgeAndGoesWithIt()
    {
        var game = Launch();
        OutScreenUI best = game.OffScoreDisplay, mine = All<OutScreenUI>().Single(m => m.Target == Player.transform);
        Player.transform.position = new Vector3(-50, -20);
        Host.Frames(2);
        // With the player at -20, the best marker sits at y 0 and x of -50 + 30·16/9 - 10, about
        // -6.67.
        Assert.Equal(new Vector2(-50 + 30 * 16 / 9f - 10, 0), (Vector2)best.transform.position);
        Assert.Equal("50", best.DistanceTM.text);
        Assert.Equal(game.OffScreenScoreIcon, best.IconDisplay.sprite);
        // The player's own marker has size destination 0 while the player is in view. Setting
        // YOnly makes the best marker's size destination 1.
        Assert.Equal(0, mine.Lo.SizeDestination);
        best.YOnly = true;
        Host.Frame();
        Assert.Equal(1, best.Lo.SizeDestination);
        Player.transform.position = new Vector3(-50, -100);
        Host.Frames(3);
        // At y -100 the player's marker is destroyed with its target, while the best marker
        // remains.
        Assert.True(mine == null);
        Assert.True(best != null);
    }

    [Fact]
    public void PrefabFloorsComeFromEveryBaseAndTheStagePrefab()
    {
        Launch();
        var tower = TowerControl.Control;
        int arches = 0, steps = 0;
        for (int i = 0; i < 8; i++)
        {
            int h = tower.TowerHeight;
            tower.GenerateBase();
            Assert.Equal(h + 1, tower.TowerHeight);
            // Each new floor holds either an arch (a shape at x 0, 27.5 above the floor base) or a
            // step (a shape at x 32, 2.5 above it), never both. Over 8 floors, both kinds must
            // turn up.
            bool arch = At(0, 80 * h + 27.5f) != null, step = At(32, 80 * h + 2.5f) != null;
            Assert.NotEqual(arch, step);
            arches += arch ? 1 : 0;
            steps += step ? 1 : 0;
        }
        Assert.True(arches > 0 && steps > 0, $"{arches} arches, {steps} steps");
        float y = 80 * tower.TowerHeight;
        tower.GenerateStage();
        // A stage built from the stage prefab has a shape at (-20, 20) above its base and a
        // layer-12 shape at (20, 50).
        Assert.NotNull(At(-20, y + 20));
        Assert.Equal(12, At(20, y + 50).gameObject.layer);
    }

    [Fact]
    public void TowerGridPlacesBaseCellsAndRandomPiecesWithoutOverlap()
    {
        Launch();
        var tower = TowerControl.Control;
        float y = 80 * tower.TowerHeight;
        tower.GenerateStage(tower.BaseStage);
        // A block covers cell index x·16 + c for each column x from PosX over SizeX and each row c
        // from PosY over SizeY.
        var cells = tower.BaseStage.SelectMany(b => from x in Enumerable.Range(b.PosX, b.SizeX)
                                                    from c in Enumerable.Range(b.PosY, b.SizeY) select x * 16 + c).ToHashSet();
        for (int i = 0; i < 256; i++)
        {
            Assert.Equal(cells.Contains(i), tower.StageGridOccupation[i]);
            // Cell i has its centre at x = i/16·5 - 37.5 and at i%16·5 + 2.5 above the base. For
            // example, cell 17 is column 1, row 1, so it is checked at (-32.5, y + 7.5).
            Assert.Equal(cells.Contains(i), At(i / 16 * 5 - 37.5f, y + i % 16 * 5 + 2.5f) != null);
        }
        int area = tower.RandomStage.Sum(b => b.SizeX * b.SizeY);
        for (int f = 0; f < 5; f++)
        {
            tower.GenerateStage(tower.RandomStage);
            // Each of five random stages fills exactly the pieces' total area, so no two pieces
            // share a cell.
            Assert.Equal(area, tower.StageGridOccupation.Count(o => o));
        }
        // A piece as large as the grid fits it; one with no room left is left out.
        tower.GenerateStage(new[] { new Block(16, 16), new Block(1, 1) });
        Assert.DoesNotContain(false, tower.StageGridOccupation);
    }
}

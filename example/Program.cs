// The start: sets the engine stand-in up, opens the main menu and plays an input script, one
// event a line: "<frame> <command> [args]" (see Apply for the commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Game
{
    public static int Main(string[] args)
    {
        string prefs = Setting("PLATFORMHELL_PREFS", "player.prefs");
        string board = Setting("PLATFORMHELL_BOARD", "http://127.0.0.1:5080/");
        int seed = int.Parse(Setting("PLATFORMHELL_SEED", "1"), CultureInfo.InvariantCulture);
        string script = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
            else if (args[i] == "--board" && i + 1 < args.Length) board = args[++i];
            else if (args[i] == "--seed" && i + 1 < args.Length) seed = int.Parse(args[++i], CultureInfo.InvariantCulture);
            else script = args[i];
        }

        Setup(prefs, board, seed);
        using (TextReader reader = script == null ? Console.In : new StreamReader(script))
            Run(reader, Console.Out);
        return 0;
    }

    static string Setting(string variable, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(variable);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    /// <summary>What the player does at launch: screen, random seed, PlayerPrefs file (null keeps
    /// them in memory), score board, the scenes, then the main menu.</summary>
    public static void Setup(string prefsFile, string boardUrl, int seed)
    {
        Host.SetScreen(1920, 1080);
        Host.Seed(seed);
        Host.PlayerPrefsFile = prefsFile;
        Scenes.BoardURL = boardUrl;
        Scenes.Register();
        Host.StartScene("MainMenu");
    }

    /// <summary>Plays a script: before each frame, applies that frame's events (frames counted from
    /// this call), then runs the frame. Ends at the script's end, on "quit", or once the game has
    /// called Application.Quit. Returns the number of frames run.</summary>
    public static int Run(TextReader script, TextWriter output)
    {
        List<(int Frame, string Command, string Args)> events = Parse(script);
        int frame = 0, next = 0;
        while (next < events.Count && !Host.QuitRequested)
        {
            while (next < events.Count && events[next].Frame <= frame)
            {
                var e = events[next++];
                if (!Apply(e.Command, e.Args, frame, output)) return frame;
                if (Host.QuitRequested) return frame;
            }
            if (next >= events.Count) break;
            Host.Frame();
            frame++;
        }
        return frame;
    }

    static List<(int, string, string)> Parse(TextReader script)
    {
        var events = new List<(int, string, string)>();
        string line;
        int number = 0;
        while ((line = script.ReadLine()) != null)
        {
            number++;
            line = line.TrimEnd('\r');
            string trimmed = line.TrimStart();
            if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
            string[] head = trimmed.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            if (head.Length < 2 || !int.TryParse(head[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int frame))
                throw new FormatException($"input script line {number}: expected \"<frame> <command> [args]\": {line}");
            string command = head[1];
            // "type" keeps the rest of the line as it is (after one space); other commands drop comments.
            int at = trimmed.IndexOf(command, head[0].Length, StringComparison.Ordinal) + command.Length;
            string rest = at < trimmed.Length ? trimmed.Substring(at + 1) : "";
            if (command != "type")
            {
                int hash = rest.IndexOf('#');
                rest = (hash >= 0 ? rest.Substring(0, hash) : rest).Trim();
            }
            events.Add((frame, command, rest));
        }
        // Stable: events of one frame keep their order in the file.
        return events.Select((e, i) => (e, i)).OrderBy(p => p.e.Item1).ThenBy(p => p.i).Select(p => p.e).ToList();
    }

    /// <summary>Applies one event; false ends the script.</summary>
    static bool Apply(string command, string rest, int frame, TextWriter output)
    {
        string[] args = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            case "press": Host.SetButton(args[0], true); break;
            case "release": Host.SetButton(args[0], false); break;
            case "axis": Host.SetAxis(args[0], Number(args[1])); break;
            case "key": Host.PressKey(Enum.Parse<KeyCode>(args[0])); break;
            case "mouse": Host.SetMousePosition(new Vector3(Number(args[0]), Number(args[1]), 0)); break;
            case "mousedown": Host.SetMouseButton(int.Parse(args[0], CultureInfo.InvariantCulture), true); break;
            case "mouseup": Host.SetMouseButton(int.Parse(args[0], CultureInfo.InvariantCulture), false); break;
            case "click": Click(args[0]); break;
            case "type": GameControl.Control.Monicker.text = rest; break;
            case "status": output.WriteLine(Status(frame)); break;
            // The player's window closes: the engine sends OnApplicationQuit.
            case "quit": Application.Quit(); return false;
            default: throw new FormatException("unknown input script command: " + command);
        }
        return true;
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>What a scene button's OnClick would call.</summary>
    static void Click(string method)
    {
        switch (method)
        {
            case "LaunchGame": Scenes.Menu.LaunchGame(); break;
            case "ExitGame": Scenes.Menu.ExitGame(); break;
            case "GoFacebook": Scenes.Menu.GoFacebook(); break;
            case "GoTwitter": Scenes.Menu.GoTwitter(); break;
            case "TogglePause": GameControl.Control.TogglePause(); break;
            case "SubmitScore": GameControl.Control.SubmitScore(); break;
            case "RestartLevel": GameControl.Control.RestartLevel(); break;
            case "GoToMainMenu": GameControl.Control.GoToMainMenu(); break;
            // The level's debug buttons: a prefab floor on top of the tower.
            case "GenerateBase": TowerControl.Control.GenerateBase(); break;
            case "GenerateStage": TowerControl.Control.GenerateStage(); break;
            default: throw new FormatException("no button calls " + method);
        }
    }

    /// <summary>One line: scene, frame, times and, in the level, the player, scores, screens, tower,
    /// shapes, water, camera and sounds.</summary>
    public static string Status(int frame)
    {
        string scene = SceneManager.GetActiveScene().name;
        string line = Inv($"status scene={scene} frame={frame} gtime={GameTime.GTime:0.###} timescale={Time.timeScale:0.###}");
        GameControl game = GameControl.Control;
        if (scene != "PlatformHell" || game == null) return line;

        Player player = game.PLs.Count > 0 ? game.PLs[0] : null;
        line += player == null ? " player=dead"
            : Inv($" player={V((Vector2)player.transform.position)} vel={V(player.RB.velocity)} mass={player.RB.mass:0.##} ap={player.ActionPoints}");
        line += Inv($" best={game.BestHeight:0.##} bestText=\"{game.CurrentBestScore.text}\" personal=\"{game.PersonalBest.text}\"");
        line += Inv($" pause={game.ScreenPause.activeSelf} death={game.ScreenDeath.activeSelf}");
        if (TowerControl.Control != null) line += Inv($" tower={TowerControl.Control.TowerHeight}");
        if (MeshGenerator.MG != null)
            line += Inv($" shapes={MeshGenerator.MG.Shapes.Count} shapeMass={MeshGenerator.MG.Shapes.Sum(s => s.Mass):0.#}");
        line += Inv($" water={game.WaterControl.transform.position.y:0.##} camera={V(Camera.main.transform.position)}");
        if (SoundControl.Control != null) line += Inv($" sounds={SoundControl.Control.ActiveSounds.Count}");
        return line;
    }

    static string V(Vector2 v) => Inv($"({v.x:0.##},{v.y:0.##})");
    static string V(Vector3 v) => Inv($"({v.x:0.##},{v.y:0.##},{v.z:0.##})");
    static string Inv(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);
}

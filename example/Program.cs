// The start: plays the game on the stand-in host. It loads the splash scene and runs frames at 30
// a second, reading one command a line from standard input (see README.md), until the input ends
// or the game quits.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Seconds per simulated frame; every Host.Step here advances the game by this amount, so 30
    /// steps make one second.
    /// </summary>
    public const float Frame = 1f / 30;

    public static int Main()
    {
        // Registration comes first so the splash name has a builder by the time it is loaded.
        Scenes.Register();
        Host.LoadScene(Scenes.Splash);
        string line;
        // The quit flag is checked before each read, so once the game quits no further command is
        // consumed.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with "#" are skipped without being
            // echoed.
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            // The command is echoed before it runs, so any output it causes follows its own line.
            Console.WriteLine("> " + line.Trim());
            Run(words);
        }
        return 0;
    }

    static void Run(string[] words)
    {
        // Parses word i with the invariant culture, so "0.5" reads the same under any locale; a
        // missing word or a non-numeric one throws out of Run and out of Main.
        float F(int i) => float.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "wait": Wait(F(1)); break;
            case "touch":
                // Five or more words make a swipe from the first point to the second, as in "touch
                // 0.5 0.2 0.5 0.8"; "touch 0.5 0.5" is a tap.
                if (words.Length > 3) Swipe(F(1), F(2), F(3), F(4));
                else Tap(F(1), F(2));
                break;
            case "click": Click(words[1]); break;
            case "key":
                Host.SetKey(words[1]);
                // One frame is stepped after setting the key so the scripts get an update in which
                // to see it.
                Host.Step(Frame);
                break;
            // The rest of the words are joined with single spaces, so runs of spaces in the answer
            // collapse to one.
            case "answer": Host.Answer(string.Join(" ", words.Skip(1))); break;
            case "state": Console.WriteLine(State()); break;
            case "map":
                GameConfig.LoadMapTest(System.IO.File.ReadAllText(words[1]));
                // The count printed is taken from the map data after the load, as a check that the
                // file was read.
                Console.WriteLine("map test piece of " + GameConfig.GetMapData().ObstacleList.Count + " obstacles");
                break;
            default: Console.WriteLine("unknown command " + words[0]); break;
        }
    }

    public static void Wait(float seconds)
    {
        // The frame count is seconds / Frame rounded: "wait 1" steps 30 frames and "wait 0.01"
        // rounds 0.3 to 0 and steps none; a quit ends the wait early.
        for (int i = 0; i < Mathf.RoundToInt(seconds / Frame) && !Host.QuitRequested; i++) Host.Step(Frame);
    }

    /// <summary>
    /// Scales fractions by the screen size: (0.5, 0.25) on a 640 by 960 screen gives (320, 240).
    /// </summary>
    static Vector2 Point(float x, float y) => new Vector2(x * Screen.width, y * Screen.height);

    /// <summary>A finger down at a point of the screen (fractions from the bottom left), then up.</summary>
    public static void Tap(float x, float y)
    {
        // Began and Ended each get their own frame, so a tap takes two frames.
        Host.SetTouches(new Touch { position = Point(x, y), phase = TouchPhase.Began, deltaTime = Frame });
        Host.Step(Frame);
        Host.SetTouches(new Touch { position = Point(x, y), phase = TouchPhase.Ended, deltaTime = Frame });
        Host.Step(Frame);
    }

    /// <summary>A finger dragged from one point to another over ten frames.</summary>
    public static void Swipe(float x, float y, float x2, float y2)
    {
        const int steps = 10;
        Vector2 from = Point(x, y), to = Point(x2, y2);
        // Each move adds a tenth of the distance: from (0,0) to (100,0) the delta is (10,0) and
        // the moved points are 10, 20 … 100, so the last move already lands on the end point.
        Vector2 delta = new Vector2((to.x - from.x) / steps, (to.y - from.y) / steps);
        Host.SetTouches(new Touch { position = from, phase = TouchPhase.Began, deltaTime = Frame });
        Host.Step(Frame);
        for (int i = 1; i <= steps; i++)
        {
            Host.SetTouches(new Touch { position = new Vector2(from.x + delta.x * i, from.y + delta.y * i), deltaPosition = delta, phase = TouchPhase.Moved, deltaTime = Frame });
            Host.Step(Frame);
        }
        Host.SetTouches(new Touch { position = to, phase = TouchPhase.Ended, deltaTime = Frame });
        Host.Step(Frame);
    }

    /// <summary>An NGUI click on the active object of that name; "Parent/child" picks a child.</summary>
    public static bool Click(string path)
    {
        // The first part is looked up across the scene, and each later part only among the
        // children of the one before; once a step misses, go stays null.
        string[] parts = path.Split('/');
        GameObject go = GameObject.Find(parts[0]);
        foreach (string part in parts.Skip(1))
            go = go == null ? null : go.transform.Find(part)?.gameObject;
        // activeInHierarchy is used, so an object that is active itself but sits under an inactive
        // parent counts as not clickable.
        if (go == null || !go.activeInHierarchy)
        {
            Console.WriteLine("no active " + path);
            return false;
        }
        // As NGUI reports a tap: pressed, released, clicked.
        UIEventListener listener = go.GetComponent<UIEventListener>();
        // Each call is null-conditional, so an object with no listener or no handler still steps a
        // frame and returns true.
        Host.Run(() => listener?.onPress?.Invoke(go, true));
        Host.Run(() => listener?.onPress?.Invoke(go, false));
        Host.Run(() => listener?.onClick?.Invoke(go));
        Host.Step(Frame);
        return true;
    }

    /// <summary>
    /// Only the names in this list that GameObject.Find returns are reported by State.
    /// </summary>
    static readonly string[] Panels =
    {
        "LoadingContainer", "MainScreen", "GameUI", "PauseScreen", "ResultContainer", "SettingPanel",
        "CharacterSelectContainer", "CoinReward"
    };

    /// <summary>One line: the run, the saved data, the player and what is on screen.</summary>
    public static string State()
    {
        ElretroEngine e = ElretroEngine.i;
        ElretroUserData user = ElretroUserData.i;
        string player = "none";
        if (e.playerScript != null)
        {
            Vector3 p = e.playerScript.transform.position;
            // Cells are 40 units wide and rounded: x = 85 gives 85 / 40 = 2.125, cell 2.
            player = "CHA_" + e.playerScript.characterId + " cell=" + Mathf.RoundToInt(p.x / 40) + "," + Mathf.RoundToInt(p.z / 40) +
                     " heading=" + e.playerScript.chaDirection;
        }
        // The item is the sprite name on the item bar's "progress" child, read only while the bar
        // is active.
        string item = e.itemScript != null && e.itemScript.gameObject.activeSelf
            ? e.itemScript.transform.Find("progress").GetComponent<UISprite>().spriteName : "none";
        string panels = string.Join(",", Panels.Where(p => GameObject.Find(p) != null));
        // Ids 0 to 30, the same range as the CHA_ prefabs; id 0 always appears because the saved
        // list always starts with it.
        string owned = string.Join(",", Enumerable.Range(0, 31).Where(user.HasCharacter));
        // Playing needs both the map generator's started flag and the engine's own flag.
        return $"state playing={MapGen.IsGameStarted && e.IsPlaying} score={e.Score} coins={user.Coin} best={user.BestScore} " +
               $"infamy={e.InfamyLevel} player={player} enemies={e.EnemyCountObject()} item={item} panels={panels} owned={owned}";
    }
}

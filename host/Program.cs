// The start: does the engine host's part. It registers the scenes and prefabs, loads MainMenu, runs frames,
// and reads one command a line from standard input, as a finger on a device would act.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Sends every Debug log line to the console, builds all scenes and prefabs, loads MainMenu and
    /// runs half a second before taking commands. Blank lines and lines starting with # are
    /// skipped; others are echoed with a leading &gt; and handed to Command. The loop ends at end
    /// of input, on a quit request or when a command returns false, after which OnApplicationQuit
    /// is broadcast once. The exit code is always 0.
    /// </summary>
    public static int Main(string[] args)
    {
        Debug.logged += Console.WriteLine;
        Scenes.RegisterAll();
        Engine.LoadSceneNow("MainMenu");
        Engine.Run(0.5f);
        string line;
        // quitRequested is tested before ReadLine, so no further line is read once the game has
        // asked to quit.
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (!Command(line)) break;
        }
        Engine.Broadcast("OnApplicationQuit");
        return 0;
    }

    /// <summary>Carries out one typed command; false once the game should end.</summary>
    public static bool Command(string line)
    {
        // Splits at the first run of spaces into at most two words, so "tap Play Now" gives the
        // command tap and the argument Play Now; Main passes only trimmed, non-empty lines.
        string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        // Pointer actions happen at the screen centre; on a 1080 by 1920 screen that is (540,
        // 960).
        Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        switch (words[0])
        {
            case "tap":
                Button button = FindButton(arg);
                if (button == null) { Console.WriteLine("No active, interactable button named '" + arg + "'."); return true; }
                // The press, the release and the button's Press are queued as one action, then two
                // frames are run.
                Input.Queue(() => { Input.MouseDown(centre); Input.MouseUp(centre); UIObjects.Press(button); });
                Frames(2);
                break;
            case "touch":
                Input.Queue(() => Input.MouseDown(centre));
                Input.Queue(() => Input.MouseUp(centre));
                Frames(3);
                break;
            case "swipe":
                Vector3 d;
                switch (arg)
                {
                    case "left": d = Vector3.left; break;
                    case "right": d = Vector3.right; break;
                    case "up": d = Vector3.up; break;
                    case "down": d = Vector3.down; break;
                    default: Console.WriteLine("swipe left|right|up|down"); return true;
                }
                // The swipe covers 30% of the screen width from the centre, with a midpoint step
                // between down and up; on a screen 1080 wide, a left swipe ends 324 pixels left of
                // centre, at x = 216.
                Vector3 end = centre + d * (Screen.width * 0.3f);
                Input.Queue(() => Input.MouseDown(centre));
                Input.Queue(() => Input.mousePosition = centre + (end - centre) * 0.5f);
                Input.Queue(() => Input.MouseUp(end));
                Frames(4);
                break;
            case "key":
                // Key names match KeyCode members regardless of case, so space finds Space.
                if (!Enum.TryParse(arg, true, out KeyCode key)) { Console.WriteLine("Unknown key '" + arg + "'."); return true; }
                Input.Queue(() => Input.PressKey(key));
                Input.Queue(() => Input.ReleaseKey(key));
                Frames(3);
                break;
            case "wait":
                // The invariant culture makes 1.5 read as one and a half seconds whatever the
                // machine's locale.
                if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                { Console.WriteLine("wait SECONDS"); return true; }
                Engine.Run(seconds);
                break;
            case "show":
                Console.Write(Show());
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("Commands: tap NAME, touch, swipe left|right|up|down, key NAME, wait SECONDS, show, quit");
                break;
        }
        // A command that leads the game to request a quit ends the loop in Main through this
        // result.
        return !Engine.quitRequested;
    }

    /// <summary>
    /// Steps the engine up to count frames, stopping early once a quit is requested.
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.quitRequested; i++) Engine.Step();
    }

    /// <summary>
    /// Gathers the active scene's roots plus every parentless object FindObjectsOfType returns,
    /// removes duplicates with Distinct and expands each into itself and its descendants;
    /// GetComponentsInChildren is called without includeInactive, so inactive children are left
    /// out.
    /// </summary>
    static IEnumerable<GameObject> Active()
    {
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Concat(UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            .Distinct().SelectMany(g => g.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
    }

    /// <summary>The active, interactable button of that name, or else the one whose label reads so.</summary>
    public static Button FindButton(string name)
    {
        // Only buttons that are active, enabled and interactable count; a match on the object name
        // wins over a match on a child Text, even when the label match comes earlier in the list.
        List<Button> buttons = Active().Select(g => g.GetComponent<Button>())
            .Where(b => b != null && b.isActiveAndEnabled && b.interactable).ToList();
        return buttons.FirstOrDefault(b => b.name == name)
            ?? buttons.FirstOrDefault(b => b.GetComponentsInChildren<Text>().Any(t => t.text == name));
    }

    /// <summary>The scene, each active screen and every visible text and button.</summary>
    public static string Show()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("Scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        List<GameObject> shown = Active().ToList();
        // Every shown object that carries a Panel is listed, comma-separated; the line is left out
        // when there are none.
        string screens = string.Join(", ", shown.Where(g => g.GetComponent<Panel>() != null).Select(g => g.name));
        if (screens.Length > 0) sb.AppendLine("Screens: " + screens);
        // The meters a player watches: bars (sliders), the boost button's fill and the boss's shift meter.
        foreach (GameObject g in shown)
        {
            Slider bar = g.GetComponent<Slider>();
            // Values print as rounded percentages: a slider at 0.456 prints 46%.
            if (bar != null && bar.isActiveAndEnabled) sb.AppendLine("  " + g.name + ": bar " + Mathf.RoundToInt(bar.value * 100f) + "%");
            // The boost button's fill image is used when present, otherwise the boss minigame's
            // shift meter.
            Image fill = g.GetComponent<BoostButton>()?.fillImage ?? g.GetComponent<BossMinigame>()?.shiftMeter;
            if (fill != null && fill.isActiveAndEnabled) sb.AppendLine("  " + fill.name + ": fill " + Mathf.RoundToInt(fill.fillAmount * 100f) + "%");
        }
        foreach (GameObject g in shown)
        {
            Text text = g.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) sb.AppendLine("  " + g.name + ": " + text.text.Replace("\n", " "));
            Button b = g.GetComponent<Button>();
            if (b != null && b.enabled) sb.AppendLine("  [" + g.name + "]" + (b.interactable ? "" : " (off)"));
        }
        Car player = Car.currentPlayer;
        if (player != null && GameLogic.instance != null && GameLogic.instance.IsReady())
        {
            // The player's lane, and the nearest track pieces and cars ahead of it with their lane and distance.
            sb.AppendLine("  PlayerLane: " + player.CurrentNode().lane);
            // Candidates need an enabled collider and a pickup, crate, ramp or car other than the
            // player; only those with a greater z than the player are kept, nearest first, at most
            // four.
            var ahead = shown.Where(g => g.GetComponent<Collider>() is Collider c && c.enabled
                    && (g.GetComponent<LugnutPickup>() || g.GetComponent<Crate>() || g.GetComponent<Ramp>() || g.GetComponent<Car>() is Car car && car != player))
                .Select(g => (g, distance: g.transform.position.z - player.transform.position.z))
                .Where(p => p.distance > 0f).OrderBy(p => p.distance).Take(4);
            // The lane is x divided by LaneWidth, rounded, plus 2: x = 0 gives lane 2 and x =
            // -LaneWidth gives lane 1. Cars print as Traffic when they are obstacle cars and as
            // Rival otherwise, and the distance is rounded to whole metres.
            foreach (var (g, distance) in ahead)
                sb.AppendLine("  Ahead: " + (g.GetComponent<Car>() is Car other ? (other.isObstacleCar ? "Traffic" : "Rival") : g.name) + " in lane " + (Mathf.RoundToInt(g.transform.position.x / Scenes.LaneWidth) + 2) + ", " + Mathf.RoundToInt(distance) + " m");
        }
        // How many notches each garage stats bar lights.
        foreach (CarStats c in shown.Select(g => g.GetComponent<CarStats>()).Where(c => c != null))
            sb.AppendLine("  " + c.name + ": speed " + c.speedNotches.Count(n => n.activeSelf) + ", accel " + c.accelNotches.Count(n => n.activeSelf)
                + ", boost " + c.boostNotches.Count(n => n.activeSelf) + ", boost time " + c.boostTimeNotches.Count(n => n.activeSelf) + " notches lit");
        return sb.ToString();
    }
}

/*
 * Reads commands from standard input until it ends and applies each one to a single HeroScene
 * built at startup. After every command that succeeds it prints the status line, and after
 * malformed input it prints an error line and keeps reading. Static scene state carries over from
 * one command to the next.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// Does Unity's part for the hero: builds the scene, runs frames of 1/60 s and turns typed lines into
// button presses, menu calls and touches. One command a line; see README.md.
public static class Program
{
    static HeroScene scene;

    public static void Main()
    {
        scene = new HeroScene();
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without printing a status line.
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            // Only format, index and missing-method errors are reported here. For example, "wait"
            // with no number fails on words[1], and "call Foo" with no receiver makes SendMessage
            // throw MissingMethodException. Any other exception ends the program.
            try
            {
                Run(words);
                Console.WriteLine(Status());
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is MissingMethodException)
            {
                Console.WriteLine("cannot read '" + line + "': " + e.Message);
            }
        }
    }

    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                // The state is captured before running, so the callback prints only changes of
                // animator state, with their time and position. "wait 1" runs Math.Round(1 /
                // (1/60)) = 60 frames.
                string state = scene.Anim.stateName;
                scene.Run(Number(words[1]), () =>
                {
                    if (scene.Anim.stateName != state)
                    {
                        state = scene.Anim.stateName;
                        Console.WriteLine($"  {Time.time:0.00}s {state} x={scene.Position.x:0.0} y={scene.Position.y:0.0}");
                    }
                });
                break;
            case "call":
                scene.Call(words[1]);
                break;
            case "touch":
                scene.Touch(words[1]);
                break;
            case "set":
                // "true" and "false" become 1 and 0, and anything else must parse as an integer.
                // The flags below treat any nonzero value as true, so "set Playing 2" turns play
                // on, while "set FX 2" stores 2.
                int value = words[2] == "true" ? 1 : words[2] == "false" ? 0 : int.Parse(words[2], CultureInfo.InvariantCulture);
                switch (words[1])
                {
                    case "Playing": Initialize.Playing = value != 0; break;
                    case "PlayingBonus": Initialize.PlayingBonus = value != 0; break;
                    case "FX": Initialize.FX = value; break;
                    case "nWhites": GameController.nWhites = value; break;
                    default: throw new FormatException("no setting " + words[1]);
                }
                break;
            case "predict":
                // Prints the controller's prediction for that many seconds ahead, together with
                // its current SpeedX. No frames are run.
                HeroController.XYposition pos = scene.Controller.FutureLocation(Number(words[1]));
                Console.WriteLine($"  predicted x={pos.x:0.0} y={pos.y:0.0}, SpeedX={scene.Controller.SpeedX():0.0}");
                break;
            default:
                throw new FormatException("unknown command");
        }
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same whatever the machine's locale.
    /// </summary>
    static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

    static string Status()
    {
        HeroController hero = scene.Controller;
        // Lists the names from Buttons whose ButtonTouches entry at the same index is enabled.
        // This relies on HeroScene building both arrays in Buttons order.
        string highlights = string.Join(",", HeroScene.Buttons.Where((b, i) => scene.ButtonTouches[i].enabled));
        string sounds = string.Join(",", new[] { ("Jump", hero.JumpFX), ("Down", hero.DownFX), ("Slide", hero.SlideFX), ("BulletTime", hero.BulletTimeFX), ("WallSlide", hero.WallSlideFX) }
            .Where(s => s.Item2.isPlaying).Select(s => s.Item1));
        // Facing comes from the sign of localScale.x: positive is right, and zero or negative
        // prints left. Alpha is printed without rounding.
        return $"{Time.time:0.00}s {scene.Anim.stateName} x={scene.Position.x:0.0} y={scene.Position.y:0.0} facing={(scene.Hero.transform.localScale.x > 0 ? "right" : "left")}"
            + $" lost={LifesManager.life} alpha={scene.Alpha} Playing={Initialize.Playing} PlayingBonus={Initialize.PlayingBonus} t_factor={Initialize.t_factor}"
            + $" nWhites={GameController.nWhites} highlights=[{highlights}] sounds=[{sounds}]";
    }
}

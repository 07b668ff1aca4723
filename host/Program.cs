// The start: runs the game's scripts, doing the engine's part. Reads the user's commands from
// standard input, one a line, and after each prints what the player sees.
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private const string Usage = "Commands: tap [X Y] (viewport, default 0.5 0.5), click NAME, back, wait SECONDS, background, foreground, quit";

        public static void Main()
        {
            Scenes.Start();
            Console.Write(Run("wait 0.1"));
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.Write(Run(line));
            }
            Console.WriteLine(Engine.QuitRequested ? "The game quit." : "Bye.");
        }

        /// <summary>
        /// Runs one command and at least one frame, and returns what the player then sees.
        /// </summary>
        public static string Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            switch (words.Length > 0 ? words[0] : "")
            {
                case "tap" when words.Length == 1:
                    Input.Tap(new Vector2(0.5f * Screen.width, 0.5f * Screen.height));
                    break;
                case "tap" when words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                                                  && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var y):
                    Input.Tap(new Vector2(x * Screen.width, y * Screen.height));
                    break;
                case "click" when words.Length == 2:
                    if (!Scenes.Buttons.TryGetValue(words[1], out var button))
                    {
                        return "No control " + words[1] + " here; known: " + string.Join(", ", Scenes.Buttons.Keys) + "\n";
                    }
                    if (!Scenes.Shown(button.control) || !button.control.IsEnabled)
                    {
                        return words[1] + " is not shown or not enabled now\n";
                    }
                    button.handler();
                    break;
                case "back":
                    Input.Press(KeyCode.Escape);
                    break;
                case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    frames = Math.Max(1, (int)Math.Round(seconds / Engine.FixedDeltaTime));
                    break;
                case "background":
                case "foreground":
                    Engine.Broadcast("OnApplicationPause", words[0] == "background");
                    break;
                default:
                    return Usage + "\n";
            }
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Frame();
            }
            return Scenes.Describe();
        }
    }
}

// The start: loads a scene of the game, runs frames, and reads typed commands from standard input, one a line.
using System;
using System.Globalization;
using UnityEngine;

namespace LordaTix.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : LordaTix.Core.SceneNames.Boot;
            Start(scene);
            string line;
            while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                string answer = Run(line);
                if (answer != null) Host.Print(answer);
            }
            if (!Host.QuitRequested) Host.Quit();
            return 0;
        }

        /// <summary>Boots the game and opens a scene at its default screen size, as the player starts.</summary>
        public static void Start(string scene)
        {
            SceneTable.Register();
            if (scene == SceneTable.Northbound) Host.SetScreen(1280, 720, 160f);
            else Host.SetScreen(1080, 1920, 420f);
            Host.Boot(typeof(LordaTix.Core.LordaTixManager).Assembly);
            Host.LoadScene(scene);
            Host.Step();
        }

        /// <summary>Runs one typed command; returns a line to print, or null.</summary>
        public static string Run(string line)
        {
            string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return null;
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "tap": Host.Tap(F(w[1]), F(w[2])); return null;
                    case "click":
                        string name = line.Trim().Substring(5).Trim();
                        GameObject target = Host.FindOnScreen(name);
                        if (target == null) return $"nothing on screen is named {name}";
                        Vector2 c = Host.ScreenCentre(target);
                        Host.Tap(c.x, c.y);
                        return null;
                    case "drag": Host.Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4]))); return null;
                    case "press": Host.PointerDown(new Vector2(F(w[1]), F(w[2]))); Host.Step(); return null;
                    case "move": Host.PointerMove(new Vector2(F(w[1]), F(w[2]))); Host.Step(); return null;
                    case "release": Host.PointerUp(new Vector2(F(w[1]), F(w[2]))); Host.Step(); return null;
                    case "key":
                        bool shift = w[1].StartsWith("shift+", StringComparison.OrdinalIgnoreCase);
                        string keyName = shift ? w[1].Substring(6) : w[1];
                        if (!TryKey(keyName, out KeyCode key)) return $"no key named {keyName}";
                        Host.KeyPress(key, shift);
                        return null;
                    case "wait": Host.Wait(F(w[1])); return null;
                    case "screen": Host.SetScreen((int)F(w[1]), (int)F(w[2]), w.Length > 3 ? F(w[3]) : Screen.dpi); Host.Step(); return null;
                    case "safearea": Host.SetSafeArea(new Rect(F(w[1]), F(w[2]), F(w[3]), F(w[4]))); Host.Step(); return null;
                    case "show": return Host.ScreenText().TrimEnd();
                    default: return $"unknown command: {w[0]}";
                }
            }
            catch (IndexOutOfRangeException) { return $"{w[0]}: missing a value"; }
            catch (FormatException) { return $"{w[0]}: not a number"; }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static bool TryKey(string name, out KeyCode key)
        {
            switch (name.ToLowerInvariant())
            {
                case "enter": key = KeyCode.Return; return true;
                case "esc": key = KeyCode.Escape; return true;
                case "up": key = KeyCode.UpArrow; return true;
                case "down": key = KeyCode.DownArrow; return true;
                case "left": key = KeyCode.LeftArrow; return true;
                case "right": key = KeyCode.RightArrow; return true;
            }
            return Enum.TryParse(name, true, out key) && Enum.IsDefined(typeof(KeyCode), key);
        }
    }
}

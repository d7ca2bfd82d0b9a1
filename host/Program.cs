/*
 * Drives the game from text. It boots with a save folder, runs 60 frames, then reads command lines
 * until end of input or "quit", printing one reply per command. Blank lines and lines starting
 * with "#" are skipped. A command with a bad number or too few words prints "?" and the line.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace RollerCoaster.Host
{
    // The start: boots the game as the Unity player does, then runs frames and takes the player's input as typed
    // lines on standard input (see README.md for the commands).
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The first argument, if any, is the save folder; otherwise ".rollercoaster" in the
            // user's home folder is used and created when missing.
            string data = args.Length > 0 ? args[0] : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".rollercoaster");
            Directory.CreateDirectory(data);
            Game.Start(data);
            Game.Run(60);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "quit")
                    break;
                try
                {
                    Console.WriteLine(Command(words));
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("? " + line);
                }
            }
            return 0;
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same whatever the system's locale.
        /// </summary>
        static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        // Two fingers or more: `down X1 Y1 X2 Y2`, then `move ...` and `up ...` with as many points
        static void Fingers(string[] words)
        {
            // Any word other than "down" or "move" is treated as a release.
            TouchPhase phase = words[0] == "down" ? TouchPhase.Began : words[0] == "move" ? TouchPhase.Moved : TouchPhase.Ended;
            // Words after the command are read in pairs, and a trailing odd word is ignored: "down
            // 1 2 3 4 5" makes two fingers.
            Touch[] touches = new Touch[(words.Length - 1) / 2];
            for (int i = 0; i < touches.Length; i++)
                touches[i] = new Touch { fingerId = i, position = new Vector2(Number(words[1 + 2 * i]), Number(words[2 + 2 * i])), phase = phase };
            Input.SetTouches(touches);
            Game.Run(1);
            // After the release frame the touches are cleared, so the next frame sees no fingers.
            if (phase == TouchPhase.Ended)
                Input.SetTouches();
        }

        public static string Command(string[] words)
        {
            switch (words[0])
            {
                case "frames":
                    Game.Run((int)Number(words[1]));
                    return "ok";
                case "wait":
                    // Seconds become whole frames, rounded up: with a frame time of 0.02, "wait
                    // 0.05" runs 3 frames.
                    Game.Run(Mathf.CeilToInt(Number(words[1]) / EngineLoop.frameTime));
                    return "ok";
                case "down":
                case "move":
                case "up":
                    // Five or more words means at least two fingers; with fewer, the mouse path
                    // below is used.
                    if (words.Length >= 5)
                    {
                        Fingers(words);
                        return "ok";
                    }
                    // The mouse button stays held for "down" and "move" and is released for "up".
                    Input.SetMouse(new Vector3(Number(words[1]), Number(words[2]), 0), words[0] != "up");
                    Game.Run(1);
                    return "ok";
                case "press":
                    if (!Buttons.Press(words[1]))
                        return "no button " + words[1] + " on screen";
                    // After the click handler runs, one more frame lets the game react before
                    // replying.
                    Game.Run(1);
                    return "ok";
                case "state":
                    return Game.Describe();
                default:
                    return "? " + string.Join(" ", words);
            }
        }
    }
}

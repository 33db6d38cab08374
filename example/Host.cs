using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace OddSpell.Example
{
    /// <summary>
    /// Unity's part: builds the scenes and prefabs, runs the frame loop and carries out a person's steps.
    /// </summary>
    public static class Host
    {
        public static bool QuitRequested => Application.QuitRequested;

        public static void Start()
        {
            Scenes.BuildBoot();
            EngineLoop.Step();
        }

        public static void Stop()
        {
            EngineLoop.Reset();
        }

        public static string Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return null;
            }
            switch (words[0])
            {
                case "key":
                    Keyboard.current.Press(words[1]);
                    EngineLoop.Step();
                    Keyboard.current.Release(words[1]);
                    EngineLoop.Step();
                    return null;
                case "hold":
                    Keyboard.current.Press(words[1]);
                    EngineLoop.Run(Seconds(words[2]));
                    Keyboard.current.Release(words[1]);
                    EngineLoop.Step();
                    return null;
                case "type":
                    UIToolkitHost.TypeText(line.Trim().Substring(5));
                    EngineLoop.Step();
                    return null;
                case "fill":
                    return UIToolkitHost.Fill(words[1], words.Length > 2 ? words[2] : "") ? Step() : $"No field named {words[1]}.";
                case "click":
                    return UIToolkitHost.Click(line.Trim().Substring(6)) ? Step() : $"No button {line.Trim().Substring(6)}.";
                case "wait":
                    EngineLoop.Run(Seconds(words[1]));
                    return null;
                case "screen":
                    return Screen();
                default:
                    return $"Unknown step: {line}";
            }
        }

        static string Step()
        {
            EngineLoop.Step();
            return null;
        }

        static float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        static string Screen()
        {
            return UIToolkitHost.Dump();
        }
    }
}

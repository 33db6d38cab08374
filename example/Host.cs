/*
 * Drives the game from text steps without a window. Start loads the boot scene once the scene
 * builders are registered. Execute turns one line into key presses, UI Toolkit actions or
 * server-side calls, then advances EngineLoop by frames or seconds. It returns null when the step
 * worked and a message when it did not. Join and As act directly on the server's spawned objects,
 * and Screen reports the UI dump plus the players, the reaction prompt and the visible canvas
 * texts.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using OddSpell.Api;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace OddSpell.Example
{
    /// <summary>
    /// Unity's part: builds the scenes and prefabs, runs the frame loop and carries out a person's steps.
    /// </summary>
    public static class Host
    {
        public static bool QuitRequested => Application.QuitRequested;

        /// <summary>
        /// Created by the first Start and kept for later calls, so the boot scene always receives
        /// the same URL.
        /// </summary>
        static AccountApi api;

        /// Starts the account API stand-in (once), builds the prefabs, scenes and boot scene, and runs the first frame.
        public static void Start()
        {
            api ??= AccountApi.StartOnFreePort();
            Scenes.Register();
            // The boot scene's builder is given the account API's URL, so the scene can reach it.
            SceneManager.RegisterSceneBuilder(Scenes.BootScenePath, scene => Scenes.BuildBoot(api.Url));
            SceneManager.LoadSceneAsync(Scenes.BootScenePath, LoadSceneMode.Single);
            EngineLoop.Step();
        }

        public static void Stop()
        {
            EngineLoop.Reset();
        }

        public static string Execute(string line)
        {
            // The split stops at three words, so the last word keeps its spaces: "fill Name Some
            // Text" gives ["fill", "Name", "Some Text"]. A blank line or a line starting with #
            // does nothing.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return null;
            }
            switch (words[0])
            {
                // The keys are pressed, held for one frame and released, and one more frame lets
                // the release take effect.
                case "key":
                    Keys(words[1], true);
                    EngineLoop.Step();
                    Keys(words[1], false);
                    EngineLoop.Step();
                    return null;
                // "hold d 1.5" keeps d down for 1.5 seconds of engine time, then releases it.
                case "hold":
                    Keys(words[1], true);
                    EngineLoop.Run(Seconds(words[2]));
                    Keys(words[1], false);
                    EngineLoop.Step();
                    return null;
                case "type":
                    // Substring(5) removes "type " and keeps every later character, spaces
                    // included.
                    UIToolkitHost.TypeText(line.TrimStart().Substring(5));
                    EngineLoop.Step();
                    return null;
                case "fill":
                    // With no value given, the field is filled with an empty string.
                    return UIToolkitHost.Fill(words[1], words.Length > 2 ? words[2] : "") ? Step() : $"No field named {words[1]}.";
                case "click":
                    // Substring(6) removes "click ", so a button label may contain spaces.
                    return UIToolkitHost.Click(line.Trim().Substring(6)) ? Step() : $"No button {line.Trim().Substring(6)}.";
                case "drag":
                    // With no second word, the target is null, and the message names "the screen".
                    return UIToolkitHost.Drag(words[1], words.Length > 2 ? words[2] : null) ? Step() : $"Nothing to drag from {words[1]} to {(words.Length > 2 ? words[2] : "the screen")}.";
                case "wait":
                    EngineLoop.Run(Seconds(words[1]));
                    return null;
                case "screen":
                    return Screen();
                case "join":
                    return Join(words[1], words[2]);
                case "as":
                    return As(words[1], words[2]);
                // A step that lacks a required word throws IndexOutOfRangeException, and a bad
                // number throws FormatException, for the caller to report.
                default:
                    return $"Unknown step: {line}";
            }
        }

        static string Step()
        {
            EngineLoop.Step();
            return null;
        }

        /// Presses a key, or the keys of a combination like `s+space` one frame apart; or releases them.
        static void Keys(string keys, bool press)
        {
            // For "s+space" on press: s goes down, one frame passes, then space goes down. On
            // release, every key is let go in the same frame.
            string[] all = keys.Split('+');
            for (int i = 0; i < all.Length; i++)
            {
                if (!press)
                {
                    Keyboard.current.Release(all[i]);
                    continue;
                }
                if (i > 0)
                {
                    EngineLoop.Step();
                }
                Keyboard.current.Press(all[i]);
            }
        }

        static float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// Another player connects from elsewhere (from a place of their own, named by their email): an extra connection
        /// that signs in with its own auth message.
        static string Join(string email, string password)
        {
            // The connection is named by the email, and the null-conditional calls cover
            // AddExtraConnection returning null.
            NetworkConnectionToClient conn = NetworkServer.AddExtraConnection(email);
            conn?.SendFromClient(new ApiAuthenticator.AuthRequestMessage { email = email, password = password });
            // Half a second of engine time passes for the sign-in. The join counts as done only if
            // the connection then owns a player identity.
            EngineLoop.Run(0.5f);
            return conn?.identity != null ? null : $"{email} could not join.";
        }

        /// A player (by character name) sends chat TEXT, or with `cmd Component.Method ARGS` calls one of their
        /// [Command]s; an argument for an object is a character name or a spawned object's name.
        static string As(string name, string rest)
        {
            NetworkIdentity player = Find(name, typeof(NetworkIdentity)) as NetworkIdentity;
            if (player == null)
            {
                return $"No player {name}.";
            }
            if (!rest.StartsWith("cmd "))
            {
                player.GetComponent<ChatMessaging>().CmdSendChatMessage(rest);
                return Step();
            }
            // "cmd PlayerDialogueServerHandler.CmdRequestStartDialogue Guide" gives call =
            // ["PlayerDialogueServerHandler.CmdRequestStartDialogue", "Guide"].
            string[] call = rest.Substring(4).Split(' ', 2);
            string[] target = call[0].Split('.');
            Component component = player.GetComponents<NetworkBehaviour>().FirstOrDefault(b => b.GetType().Name == target[0]);
            // The component is matched by its simple type name, and the method by the last
            // dot-separated part. Every overload with that name, public or not, is a candidate.
            var methods = component?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == target[^1]) ?? Enumerable.Empty<MethodInfo>();
            foreach (MethodInfo method in methods)
            {
                ParameterInfo[] parameters = method.GetParameters();
                // The split count equals the parameter count, so the last argument keeps any
                // spaces. A count that does not match skips this overload.
                string[] texts = parameters.Length == 0 ? new string[0] : (call.Length > 1 ? call[1] : "").Split(' ', parameters.Length);
                if (texts.Length != parameters.Length)
                {
                    continue;
                }
                object[] args = parameters.Select((p, i) => Argument(p.ParameterType, texts[i])).ToArray();
                // An argument that could not be turned into its parameter type is null, which
                // rejects this overload so the next one is tried.
                if (args.All(a => a != null))
                {
                    method.Invoke(component, args);
                    return Step();
                }
            }
            return $"No command {call[0]} for these arguments.";
        }

        /// <summary>
        /// Strings pass through unchanged, and primitives are parsed with the invariant culture,
        /// null on a bad or overflowing value. Every other type is looked up as an object name by
        /// Find.
        /// </summary>
        static object Argument(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsPrimitive)
            {
                try
                {
                    return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    return null;
                }
            }
            return Find(text, type);
        }

        /// A player by character name, else a spawned object by name: its identity or its component of that type.
        static object Find(string name, Type type)
        {
            // A character name is matched without regard to case, and before any object name,
            // which must match exactly.
            NetworkIdentity identity = NetworkServer.spawned.Values.FirstOrDefault(i => i.GetComponent<PlayerCustomization>() is PlayerCustomization c && string.Equals(c.characterName, name, StringComparison.OrdinalIgnoreCase))
                ?? NetworkServer.spawned.Values.FirstOrDefault(i => i.name == name);
            if (identity == null || type == typeof(NetworkIdentity))
            {
                return identity;
            }
            // A type that is not a component, such as a struct or a nullable, yields null.
            Component component = typeof(Component).IsAssignableFrom(type) ? identity.GetComponent(type) : null;
            // The comparison uses Unity's overloaded ==, so whatever Unity counts as null comes
            // back as a plain null that As can test.
            return component != null ? component : null;
        }

        static string Screen()
        {
            string screen = UIToolkitHost.Dump();
            // With no local player (the dedicated server): every player
            foreach (NetworkIdentity player in NetworkClient.localPlayer != null ? new[] { NetworkClient.localPlayer } : NetworkServer.spawned.Values.Where(i => i.GetComponent<PlayerHealth>() != null).ToArray())
            {
                Vector3 position = player.transform.position;
                var health = player.GetComponent<PlayerHealth>();
                // Each player adds a line of the form "Player NAME in SCENE at (4.0, 1.0), health
                // 80/100", with one decimal place and a dot as separator.
                screen += string.Format(CultureInfo.InvariantCulture, "\nPlayer {0} in {1} at ({2:0.0}, {3:0.0}), health {4}/{5}",
                    player.GetComponent<PlayerCustomization>().characterName, player.gameObject.scene.name, position.x, position.y, health.currentHealth, health.maxHealth);
            }
            if (ReactionUI.Instance != null && ReactionUI.Instance.promptObject.activeSelf)
            {
                screen += "\nReaction prompt: " + ReactionUI.Instance.promptObject.name;
            }
            // Texts on the displayed canvases (the death screen, signs)
            foreach (var text in UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>())
            {
                // Only texts that are active and enabled and sit under an enabled canvas are
                // reported.
                Canvas canvas = text.GetComponentInParent<Canvas>();
                if (text.isActiveAndEnabled && canvas != null && canvas.enabled)
                {
                    screen += $"\n{text.name}: {text.text}";
                }
            }
            return screen;
        }
    }
}

// Stand-in for InputSystem and InputActionAsset (Unity Input System): project-wide actions read from the .inputactions JSON. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static InputActionAsset loaded;

        // Unity loads the project-wide actions from Assets/InputSystem_Actions.inputactions;
        // here the file is looked up beside the running assembly (or in its Assets folder).
        public static InputActionAsset actions
        {
            get
            {
                if (loaded == null)
                {
                    const string file = "InputSystem_Actions.inputactions";
                    var path = Path.Combine(AppContext.BaseDirectory, file);
                    if (!File.Exists(path))
                        path = Path.Combine(AppContext.BaseDirectory, "Assets", file);
                    loaded = InputActionAsset.FromJson(File.ReadAllText(path));
                }
                return loaded;
            }
        }

        // A new play session (the engine's reset) reads the actions afresh, without the old session's callbacks.
        internal static void ResetActions() => loaded = null;

        internal static void KeyChanged(KeyControl key)
        {
            if (loaded == null)
                return;
            foreach (var map in loaded.actionMaps)
            {
                foreach (var action in map.actions)
                    action.KeyChanged(key);
            }
        }
    }

    public class InputActionAsset
    {
        internal readonly List<InputActionMap> actionMaps = new List<InputActionMap>();

        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            var root = JObject.Parse(json);
            foreach (JObject m in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap { name = (string)m["name"] };
                foreach (JObject a in m["actions"] ?? new JArray())
                    map.actions.Add(new InputAction((string)a["name"], (string)a["type"], (string)a["expectedControlType"]));
                foreach (JObject b in m["bindings"] ?? new JArray())
                {
                    var binding = b.ToObject<InputBinding>();
                    map.FindAction(binding.action)?.AddBinding(binding);
                }
                asset.actionMaps.Add(map);
            }
            return asset;
        }

        // "Action" or "Map/Action", case-insensitive; null when there is none.
        public InputAction FindAction(string actionNameOrId)
        {
            var slash = actionNameOrId.IndexOf('/');
            foreach (var map in actionMaps)
            {
                if (slash >= 0 && !string.Equals(map.name, actionNameOrId.Substring(0, slash), StringComparison.OrdinalIgnoreCase))
                    continue;
                var action = map.FindAction(actionNameOrId.Substring(slash + 1));
                if (action != null)
                    return action;
            }
            return null;
        }
    }

    internal class InputActionMap
    {
        public string name;
        public readonly List<InputAction> actions = new List<InputAction>();

        public InputAction FindAction(string actionName)
        {
            return actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
        }
    }
}

// Stand-in for the legacy Input class (Unity): key state read from the Input System keyboard the host drives. Written from the project's callers.
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Input
    {
        // true in the frame that follows the host's press (the host presses between frames)
        public static bool GetKeyDown(KeyCode key)
        {
            return Keyboard.current.Find(key)?.downFrame == Time.frameCount;
        }

        public static bool GetKey(KeyCode key)
        {
            return Keyboard.current.Find(key)?.isPressed == true;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return Keyboard.current.Find(key)?.upFrame == Time.frameCount;
        }
    }
}

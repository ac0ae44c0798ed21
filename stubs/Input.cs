// Stand-in for Unity's Input System package (UnityEngine.InputSystem.Keyboard) and the legacy
// UnityEngine.Input.GetKeyDown: keys pressed and released by the host, read by the scripts each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        internal int pressedFrame = -1;

        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame => isPressed && pressedFrame == Engine.frame;
    }

    public class Keyboard
    {
        /// <summary>
        /// Unity's Keyboard.current is null when no keyboard is present, but this stub always
        /// returns the same instance.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        internal readonly Dictionary<string, KeyControl> keys =
            "w a s d r space up down left right 0 1 2 3 4 5 6 7 8 9".Split(' ').ToDictionary(name => name, name => new KeyControl());

        public KeyControl wKey => keys["w"];
        public KeyControl aKey => keys["a"];
        public KeyControl sKey => keys["s"];
        public KeyControl dKey => keys["d"];
        public KeyControl rKey => keys["r"];
        public KeyControl spaceKey => keys["space"];
        public KeyControl upArrowKey => keys["up"];
        public KeyControl downArrowKey => keys["down"];
        public KeyControl leftArrowKey => keys["left"];
        public KeyControl rightArrowKey => keys["right"];
        public KeyControl digit0Key => keys["0"];
        public KeyControl digit1Key => keys["1"];
        public KeyControl digit2Key => keys["2"];
        public KeyControl digit3Key => keys["3"];
        public KeyControl digit4Key => keys["4"];
        public KeyControl digit5Key => keys["5"];
        public KeyControl digit6Key => keys["6"];
        public KeyControl digit7Key => keys["7"];
        public KeyControl digit8Key => keys["8"];
        public KeyControl digit9Key => keys["9"];

        // Host side: a key held from the next frame on, until released.
        internal bool Set(string name, bool pressed)
        {
            if (!keys.TryGetValue(name, out KeyControl key)) return false;
            if (pressed && !key.isPressed) key.pressedFrame = Engine.frame + 1;
            key.isPressed = pressed;
            return true;
        }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// KeyCode holds only R here, whereas Unity's enum lists every key; GetKeyDown finds the key by
    /// its lower-cased name.
    /// </summary>
    public enum KeyCode { R }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) =>
            InputSystem.Keyboard.current.keys[key.ToString().ToLowerInvariant()].wasPressedThisFrame;
    }
}

namespace UnityEngine.SceneManagement
{
    // Stand-in for Unity's SceneManager: scenes are built by the host (Stubs.Host.RegisterScene).
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Stubs.Host.Load(sceneName);
    }
}

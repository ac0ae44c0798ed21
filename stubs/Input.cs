// Stand-in for Unity's Input System package (UnityEngine.InputSystem.Keyboard) and the legacy
// UnityEngine.Input.GetKeyDown: keys pressed and released by the host, read by the scripts each frame.
using System.Collections.Generic;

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
        public static Keyboard current { get; } = new Keyboard();

        internal readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>();

        KeyControl Key(string name) => keys.TryGetValue(name, out KeyControl k) ? k : keys[name] = new KeyControl();

        public KeyControl wKey => Key("w");
        public KeyControl aKey => Key("a");
        public KeyControl sKey => Key("s");
        public KeyControl dKey => Key("d");
        public KeyControl rKey => Key("r");
        public KeyControl spaceKey => Key("space");
        public KeyControl upArrowKey => Key("up");
        public KeyControl downArrowKey => Key("down");
        public KeyControl leftArrowKey => Key("left");
        public KeyControl rightArrowKey => Key("right");
        public KeyControl digit0Key => Key("0");
        public KeyControl digit1Key => Key("1");
        public KeyControl digit2Key => Key("2");
        public KeyControl digit3Key => Key("3");
        public KeyControl digit4Key => Key("4");
        public KeyControl digit5Key => Key("5");
        public KeyControl digit6Key => Key("6");
        public KeyControl digit7Key => Key("7");
        public KeyControl digit8Key => Key("8");
        public KeyControl digit9Key => Key("9");

        // Host side: a key held from the next frame on, until released.
        internal bool Set(string name, bool pressed)
        {
            if (!keys.ContainsKey(name) && typeof(Keyboard).GetProperty(KeyProperty(name)) == null) return false;
            KeyControl key = Key(name);
            if (pressed && !key.isPressed) key.pressedFrame = Engine.frame + 1;
            key.isPressed = pressed;
            return true;
        }

        static string KeyProperty(string name) =>
            name.Length == 1 && char.IsDigit(name[0]) ? $"digit{name}Key" : name.Length == 1 ? $"{name}Key" :
            name == "space" ? "spaceKey" : $"{name}ArrowKey";
    }
}

namespace UnityEngine
{
    public enum KeyCode { R }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) =>
            InputSystem.Keyboard.current.keys.TryGetValue(key.ToString().ToLowerInvariant(), out var k) && k.wasPressedThisFrame;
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

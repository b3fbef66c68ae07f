// Stand-in for UnityEngine's Input, Touch, KeyCode and Cursor (Unity engine; not rebuilt here): there is no
// keyboard, mouse or touch screen. Input reports a small state that the Player (or the pointer stand-in) sets with
// SetKey, SetMouseButton, mousePosition and SetTouches: nothing is pressed unless set. A press set between frames
// reads as "down" (GetKeyDown, GetMouseButtonDown) during the next frame only, as Unity samples input per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Backspace, Alpha0, Alpha9, UpArrow, DownArrow, RightArrow, LeftArrow }

    public partial struct Touch
    {
        public Vector2 position;
    }

    public static partial class Input
    {
        // Keys by their KeyCode value, mouse buttons as -1 - button.
        private static readonly HashSet<int> _held = new HashSet<int>();
        private static readonly Dictionary<int, int> _downFrame = new Dictionary<int, int>();
        private static Touch[] _touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }   // screen pixels; set by the Player
        public static int touchCount => _touches.Length;

        public static Touch GetTouch(int index) => _touches[index];
        public static bool GetKey(KeyCode key) => _held.Contains((int)key);
        public static bool GetKeyDown(KeyCode key) => Down((int)key);
        public static bool GetMouseButton(int button) => _held.Contains(-1 - button);
        public static bool GetMouseButtonDown(int button) => Down(-1 - button);

        // For the Player: press or release a key or mouse button; the touches now on the screen.
        public static void SetKey(KeyCode key, bool pressed) => Set((int)key, pressed);
        public static void SetMouseButton(int button, bool pressed) => Set(-1 - button, pressed);
        public static void SetTouches(params Vector2[] positions)
        {
            _touches = new Touch[positions.Length];
            for (int i = 0; i < positions.Length; i++) _touches[i].position = positions[i];
        }

        private static void Set(int id, bool pressed)
        {
            if (!pressed) _held.Remove(id);
            else if (_held.Add(id)) _downFrame[id] = Engine.FrameCount + 1;
        }

        private static bool Down(int id) => _downFrame.TryGetValue(id, out int frame) && frame == Engine.FrameCount;
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}

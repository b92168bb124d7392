// Stand-in for UnityEngine.Input: the mouse, touches and keys, set by the host's part before a
// frame (SetMouse, SetTouch/SetTouches, SetKey/PressKey). "Down" and "up" hold for the one frame
// that follows the change; the loop's end of frame clears them and moves touches on.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { Escape = 27, A = 97 }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Vector3 mouse;
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        static readonly List<Touch> touchList = new List<Touch>();
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(),
            keysUp = new HashSet<KeyCode>(), keysTapped = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return down[button]; }
        public static bool GetMouseButtonUp(int button) { return up[button]; }

        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        // The host's part ----------------------------------------------------------------------

        /// <summary>Puts the mouse at a screen point with the button held or not; a change makes the
        /// next frame see the button go down or up.</summary>
        public static void SetMouse(Vector3 position, bool buttonHeld, int button = 0)
        {
            mouse = new Vector3(position.x, position.y, 0f);
            if (buttonHeld && !held[button]) down[button] = true;
            if (!buttonHeld && held[button]) up[button] = true;
            held[button] = buttonHeld;
        }

        /// <summary>A finger down (Began, then Moved when it moves) or lifted (Ended) at a screen point.</summary>
        public static void SetTouch(int fingerId, Vector2 position, bool fingerDown)
        {
            int i = touchList.FindIndex(t => t.fingerId == fingerId);
            if (i < 0)
            {
                if (fingerDown) touchList.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began });
                return;
            }
            Touch touch = touchList[i];
            if (!fingerDown) touch.phase = TouchPhase.Ended;
            else if (touch.phase != TouchPhase.Began && touch.position != position) touch.phase = TouchPhase.Moved;
            touch.position = position;
            touchList[i] = touch;
        }

        /// <summary>Holds or releases a key.</summary>
        public static void SetKey(KeyCode key, bool keyHeld)
        {
            if (keyHeld && keysHeld.Add(key)) keysDown.Add(key);
            if (!keyHeld && keysHeld.Remove(key)) keysUp.Add(key);
        }

        /// <summary>Presses a key for the next frame and releases it in the frame after.</summary>
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            keysTapped.Add(key);
        }

        internal static void EndFrame()
        {
            for (int b = 0; b < 3; b++) down[b] = up[b] = false;
            keysDown.Clear();
            keysUp.Clear();
            foreach (KeyCode key in keysTapped) SetKey(key, false);
            keysTapped.Clear();
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++)
                touchList[i] = new Touch { fingerId = touchList[i].fingerId, position = touchList[i].position, phase = TouchPhase.Stationary };
        }

        internal static void Reset()
        {
            mouse = Vector3.zero;
            for (int b = 0; b < 3; b++) held[b] = down[b] = up[b] = false;
            touchList.Clear();
            keysHeld.Clear(); keysDown.Clear(); keysUp.Clear(); keysTapped.Clear();
        }
    }
}

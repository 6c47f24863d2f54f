// Stand-in for the Unity engine's Input (this machine has no Unity, and no touch screen). InputStandIn is
// the stand-in's own entry, not a Unity type: the host (or a test), playing the player, puts fingers down,
// moves them and lifts them between frames; at the start of each frame EngineLoop turns that into the
// frame's touches with Unity's phase rules: Began on the first frame a finger is down, then Moved (it
// moved since the last frame) or Stationary, and Ended on the frame after it was lifted, after which it
// is gone. As Unity does on a device, the first touch also moves the mouse position.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly List<Touch> s_Touches = new List<Touch>();
        private static Vector3 s_MousePosition;

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount => s_Touches.Count;

        public static Vector3 mousePosition => s_MousePosition;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        /// <summary>Builds this frame's touches from the fingers the host holds down or has lifted.</summary>
        internal static void BeginFrame()
        {
            s_Touches.Clear();
            foreach (var finger in InputStandIn.Fingers())
            {
                TouchPhase phase;
                if (!finger.m_Reported) phase = TouchPhase.Began;
                else if (!finger.m_Down) phase = TouchPhase.Ended;
                else phase = finger.m_Position != finger.m_LastPosition ? TouchPhase.Moved : TouchPhase.Stationary;

                // With multi-touch off, only the first finger counts.
                if (multiTouchEnabled || s_Touches.Count == 0)
                {
                    s_Touches.Add(new Touch
                    {
                        fingerId = finger.m_Id,
                        position = finger.m_Position,
                        deltaPosition = finger.m_Reported ? finger.m_Position - finger.m_LastPosition : Vector2.zero,
                        phase = phase,
                    });
                }

                finger.m_Reported = true;
                finger.m_LastPosition = finger.m_Position;
                if (phase == TouchPhase.Ended) InputStandIn.Forget(finger);
            }

            if (s_Touches.Count > 0) s_MousePosition = s_Touches[0].position;
        }

        internal static void Reset()
        {
            s_Touches.Clear();
            s_MousePosition = Vector3.zero;
            InputStandIn.Clear();
        }
    }

    /// <summary>
    /// The stand-in's own way to touch the screen (not a Unity type). Positions are screen pixels, origin at
    /// the bottom left. Calls take effect at the start of the next EngineLoop.Frame.
    /// </summary>
    public static class InputStandIn
    {
        internal sealed class Finger
        {
            internal int m_Id;
            internal Vector2 m_Position;
            internal Vector2 m_LastPosition;
            internal bool m_Down;
            internal bool m_Reported;
        }

        private static readonly List<Finger> s_Fingers = new List<Finger>();

        /// <summary>Puts the finger down at the position, or moves it there if it is already down.</summary>
        public static void Touch(Vector2 position, int fingerId = 0)
        {
            var finger = s_Fingers.Find(f => f.m_Id == fingerId);
            if (finger == null)
            {
                finger = new Finger { m_Id = fingerId };
                s_Fingers.Add(finger);
            }

            finger.m_Position = position;
            finger.m_Down = true;
        }

        /// <summary>Lifts the finger: its touch ends in the next frame (a finger never seen begins first).</summary>
        public static void Release(int fingerId = 0)
        {
            var finger = s_Fingers.Find(f => f.m_Id == fingerId);
            if (finger != null) finger.m_Down = false;
        }

        internal static Finger[] Fingers() => s_Fingers.ToArray();

        internal static void Forget(Finger finger) => s_Fingers.Remove(finger);

        internal static void Clear() => s_Fingers.Clear();
    }
}

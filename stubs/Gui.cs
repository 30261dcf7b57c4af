// Stand-in for the Unity immediate-mode GUI, events and gizmos, written for this project's scripts;
// Unity itself is not rebuilt here. Nothing is rendered: what would be shown or drawn is recorded as
// text in StandIn, and input is what the host queued there.
using System.Linq;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        KeyDown,
        KeyUp,
        Repaint,
        Used
    }

    public enum KeyCode
    {
        None,
        Space
    }

    public enum FocusType
    {
        Passive
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    /// <summary>The host sets current before it sends OnSceneGUI.</summary>
    public class Event
    {
        public static Event current;

        public EventType type;
        public int button;
        public Vector2 mousePosition;
        public KeyCode keyCode;

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public class GUILayoutOption
    {
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public FontStyle fontStyle;
    }

    public static class GUIUtility
    {
        private static int lastControlID;

        public static int GetControlID(FocusType focus) => ++lastControlID;
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
            StandIn.Shown.Add(text);
        }

        /// <summary>Shown as [text]; true once for each click that the host queued on that text.</summary>
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            StandIn.Shown.Add("[" + text + "]");
            return StandIn.Clicks.Remove(text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => StandIn.Field(text, value);

        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.green;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
            StandIn.Drawn.Add($"Gizmos.WireCube {center} {size} {color}");
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
            StandIn.Drawn.Add($"Gizmos.Sphere {center} {radius} {color}");
        }
    }
}

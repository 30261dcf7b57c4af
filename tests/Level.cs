using System.IO;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in's state is static, as Unity's scene is: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The host's part in the tests: scenes, boxes and the editor's input.</summary>
    static class Level
    {
        static Level()
        {
            // Maps that earlier runs saved would be loaded instead of created.
            if (Directory.Exists("Assets/Data"))
            {
                Directory.Delete("Assets/Data", true);
            }
        }

        public static void New(string scene)
        {
            SceneManager.LoadScene(scene);
        }

        public static GameObject Box(string name, Vector3 center, Vector3 size, int layer = 0)
        {
            GameObject box = new GameObject(name) { layer = layer };
            box.transform.position = center;
            box.AddComponent<BoxCollider>().size = size;
            return box;
        }

        /// <summary>An 80 x 80 floor with its top at y 0 around the origin.</summary>
        public static void Floor()
        {
            Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(80, 1, 80));
        }

        public static void Send(object target, params string[] messages)
        {
            foreach (string message in messages)
            {
                StandIn.Send(target, message);
            }
        }

        /// <summary>Runs the inspector once with clicks queued on those buttons.</summary>
        public static void Inspect(Editor editor, params string[] clicks)
        {
            StandIn.Shown.Clear();
            StandIn.Clicks.AddRange(clicks);
            editor.OnInspectorGUI();
            // A click on a button that was not shown lands on nothing.
            StandIn.Clicks.Clear();
        }

        public static void SceneEvent(Editor editor, EventType type, float x = 0, float z = 0, KeyCode key = KeyCode.None)
        {
            Event.current = new Event { type = type, button = 0, mousePosition = new Vector2(x, z), keyCode = key };
            StandIn.Send(editor, "OnSceneGUI");
        }
    }
}

// Stand-in for the Unity editor API, written for this project's scripts; the Unity editor itself is
// not rebuilt here. Inspectors and windows are driven by the host through StandIn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        public readonly Type InspectedType;

        public CustomEditor(Type inspectedType)
        {
            InspectedType = inspectedType;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        public readonly string ItemName;

        public MenuItem(string itemName)
        {
            ItemName = itemName;
        }
    }

    public class Editor : ScriptableObject
    {
        public Object target;

        public virtual void OnInspectorGUI()
        {
        }

        /// <summary>Creates the [CustomEditor] of the target's type, sets its target, then sends Awake and OnEnable.</summary>
        public static Editor CreateEditor(Object targetObject)
        {
            Type type = StandIn.ProjectTypes().FirstOrDefault(t => t.GetCustomAttribute<CustomEditor>()?.InspectedType == targetObject.GetType());
            Editor editor = (Editor)Activator.CreateInstance(type ?? typeof(Editor), true);
            editor.target = targetObject;
            Wake(editor);
            return editor;
        }
    }

    public class EditorWindow : ScriptableObject
    {
        private static readonly List<EditorWindow> openWindows = new List<EditorWindow>();

        /// <summary>The open window of that type, or a new one.</summary>
        public static EditorWindow GetWindow(Type windowType)
        {
            EditorWindow window = openWindows.FirstOrDefault(windowType.IsInstanceOfType);
            if (window == null)
            {
                window = (EditorWindow)CreateInstance(windowType);
                openWindows.Add(window);
            }
            return window;
        }

        /// <summary>
        /// The body is empty, so nothing is redrawn; Unity queues a repaint of the window.
        /// </summary>
        public void Repaint()
        {
        }
    }

    public static class EditorApplication
    {
        /// <summary>Runs the static method marked [MenuItem(path)]; false when there is none.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            MethodInfo method = StandIn.ProjectTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<MenuItem>()?.ItemName == menuItemPath);
            method?.Invoke(null, null);
            return method != null;
        }
    }

    public static class EditorUtility
    {
        /// <summary>Nothing to mark: SaveAssets writes every kept asset.</summary>
        public static void SetDirty(Object target)
        {
        }

        /// <summary>Records "title: message" and gives the host's queued answer, ok when none.</summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            StandIn.Dialogs.Add(title + ": " + message);
            return StandIn.DialogAnswers.Count == 0 || StandIn.DialogAnswers.Dequeue();
        }
    }

    /// <summary>Assets are kept by path and written as JSON files relative to the working folder.</summary>
    public static class AssetDatabase
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// The asset is only kept in memory until SaveAssets; Unity writes the asset file at once.
        /// </summary>
        public static void CreateAsset(Object asset, string path)
        {
            asset.name = Path.GetFileNameWithoutExtension(path);
            assets[path] = asset;
        }

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (!assets.TryGetValue(assetPath, out Object asset) && File.Exists(assetPath))
            {
                asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(assetPath), asset);
                CreateAsset(asset, assetPath);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static void SaveAssets()
        {
            foreach (KeyValuePair<string, Object> asset in assets)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(asset.Key));
                File.WriteAllText(asset.Key, JsonUtility.ToJson(asset.Value, true));
            }
        }
    }

    public static class EditorGUILayout
    {
        public static Object ObjectField(string label, Object obj, Type objType, bool allowSceneObjects) => StandIn.Field(label, obj);

        public static string TextField(string label, string text) => StandIn.Field(label, text);

        public static float FloatField(string label, float value) => StandIn.Field(label, value);

        public static bool Toggle(string label, bool value) => StandIn.Field(label, value);
    }

    /// <summary>Each call is recorded in StandIn.Drawn as one line.</summary>
    public static class Handles
    {
        public static Color color = Color.green;

        public static void Label(Vector3 position, string text)
        {
            StandIn.Drawn.Add($"Handles.Label {position} {text}");
        }

        public static void Label(Vector3 position, string text, GUIStyle style)
        {
            StandIn.Drawn.Add($"Handles.Label {position} {text} {style.normal.textColor}");
        }

        public static void SphereHandleCap(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType)
        {
            StandIn.Drawn.Add($"Handles.Sphere {position} {size} {color}");
        }

        public static void DrawDottedLine(Vector3 p1, Vector3 p2, float screenSpaceSize)
        {
            StandIn.Drawn.Add($"Handles.DottedLine {p1} {p2} {screenSpaceSize} {color}");
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
            StandIn.Drawn.Add($"Handles.WireCube {center} {size} {color}");
        }

        public static void DrawSolidArc(Vector3 center, Vector3 normal, Vector3 from, float angle, float radius)
        {
            StandIn.Drawn.Add($"Handles.SolidArc {center} {from} {angle} {radius} {color}");
        }
    }

    public static class HandleUtility
    {
        /// <summary>
        /// The body is empty here; Unity makes the control the default, so scene clicks do not
        /// deselect the object.
        /// </summary>
        public static void AddDefaultControl(int controlID)
        {
        }

        public static Ray GUIPointToWorldRay(Vector2 position) => StandIn.RayDown(position);
    }

    /// <summary>The host places camera; a new scene has none.</summary>
    public class SceneView
    {
        public static SceneView currentDrawingSceneView = new SceneView();

        public Camera camera;
    }
}

namespace UnityEditor.SceneManagement
{
    public static class EditorSceneManager
    {
        /// <summary>
        /// The call is only recorded and returns true; Unity marks the scene as changed.
        /// </summary>
        public static bool MarkSceneDirty(Scene scene)
        {
            StandIn.SceneCalls.Add("MarkSceneDirty " + scene.name);
            return true;
        }

        /// <summary>
        /// No file is written here; Unity saves the scene to disk and reports whether it succeeded.
        /// </summary>
        public static bool SaveScene(Scene scene)
        {
            StandIn.SceneCalls.Add("SaveScene " + scene.name);
            return true;
        }
    }
}

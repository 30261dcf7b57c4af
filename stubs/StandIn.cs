// Stand-in only, no Unity API: the host's side of the Unity stand-in. It records what the scripts
// showed, drew, logged and asked, holds the input the host queued, and sends Unity's messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEditor;
using UnityEngine.AI;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Each label, field and button an inspector or window showed, a line each.</summary>
        public static readonly List<string> Shown = new List<string>();
        /// <summary>Each Gizmos, Handles and Debug drawing call, a line each.</summary>
        public static readonly List<string> Drawn = new List<string>();
        public static readonly List<string> Logs = new List<string>();
        /// <summary>Each dialog as "title: message".</summary>
        public static readonly List<string> Dialogs = new List<string>();
        /// <summary>Each call of EditorSceneManager, as "MarkSceneDirty name" or "SaveScene name".</summary>
        public static readonly List<string> SceneCalls = new List<string>();

        /// <summary>Button texts the host clicked; each click is taken by the next button of that text.</summary>
        public static readonly List<string> Clicks = new List<string>();
        /// <summary>Values the host typed or picked, by field label; each is taken by the next field of that label.</summary>
        public static readonly Dictionary<string, object> Typed = new Dictionary<string, object>();
        /// <summary>The host's answers to the next dialogs; true (ok) when none is queued.</summary>
        public static readonly Queue<bool> DialogAnswers = new Queue<bool>();

        /// <summary>Calls the message method (Awake, Start, Update, OnGUI ...) that the object declares, if any.</summary>
        public static void Send(object target, string message)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }

        internal static T Field<T>(string label, T value)
        {
            if (Typed.Remove(label, out object typed))
            {
                value = (T)typed;
            }
            Shown.Add(label + " " + value);
            return value;
        }

        /// <summary>A screen or GUI point (x, y) looks straight down on world (x, ?, y).</summary>
        internal static Ray RayDown(Vector2 point) => new Ray(new Vector3(point.x, 500f, point.y), Vector3.down);

        /// <summary>The types of the assemblies built against this stand-in.</summary>
        internal static IEnumerable<Type> ProjectTypes()
        {
            string self = typeof(StandIn).Assembly.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == self))
                .SelectMany(a => a.GetTypes());
        }

        internal static void Clear()
        {
            Shown.Clear();
            Drawn.Clear();
            Logs.Clear();
            Dialogs.Clear();
            SceneCalls.Clear();
            Clicks.Clear();
            Typed.Clear();
            DialogAnswers.Clear();
            NavMesh.Walkable.Clear();
            Event.current = null;
            SceneView.currentDrawingSceneView.camera = null;
            Input.buttonDown = -1;
        }
    }
}

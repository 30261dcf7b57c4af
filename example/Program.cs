// The example plays the host's part that Unity plays in the game: it builds a small level, drives the
// navigation editor and the cover baker as the Unity editor would, then runs the level, and prints
// what each part produced. Run it from the project root: dotnet run --project example
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Onward.AI.Cover;
using Onward.AI.Navigation;
using Onward.Utilities;
using UnityEditor;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

static class Program
{
    /// <summary>
    /// Order matters here: the scene is reset before BuildLevel adds its boxes, and the navigation
    /// map must be edited and saved before PlayNavigation and ShowNavigationData use the manager
    /// and its Data. PlayCover then works on the map that BakeCover left in coverManager.Data.
    /// </summary>
    static void Main()
    {
        // Each run starts from no saved maps, so the editor creates its map afresh.
        if (Directory.Exists("Assets/Data"))
        {
            // Passing true also deletes the Navigation subfolder and its files; without it
            // Directory.Delete throws on a folder that is not empty.
            Directory.Delete("Assets/Data", true);
        }
        // LoadScene empties the scene's object list, so everything built below belongs to a scene
        // named Example.
        SceneManager.LoadScene("Example");
        BuildLevel();

        NavigationManager manager = EditNavigationMap();
        PlayNavigation(manager);
        ShowNavigationData(manager.Data);

        CoverManager coverManager = BakeCover();
        PlayCover(coverManager);

        Section("MathUtilities");
        Console.WriteLine("1600 mils = " + MathUtilities.GetDegreesFromMils(1600) + " degrees; 90 degrees = " + MathUtilities.GetMilsFromDegrees(90) + " mils");
        // The exact distance between these points is 3, the square root of 1 + 4 + 4, which gives
        // a check on the printed value.
        Console.WriteLine("QuickDistance (0,0,0) to (1,2,2) = " + Vector3.zero.QuickDistance(new Vector3(1, 2, 2)));
        // The point lies past the segment's end at x 4; its foot on the endless line would be (5,
        // 0, 0), which the segment does not reach.
        Console.WriteLine("Point (5,0,3) on segment (0,0,0)-(4,0,0): " + MathUtilities.ProjectPointOnLineSegment(Vector3.zero, new Vector3(4, 0, 0), new Vector3(5, 0, 3)));
        Console.WriteLine("Segments (0,0,-1)-(0,0,1) and (-1,0,0)-(1,0,0) cross: " + MathUtilities.AreLineSegmentsCrossing(new Vector3(0, 0, -1), new Vector3(0, 0, 1), new Vector3(-1, 0, 0), new Vector3(1, 0, 0)));
        Console.WriteLine("15 in 10..20 normalized = " + MathUtilities.NormalizeValues(15, 10, 20));
        // For a 45-degree throw over 10 units on level ground with gravity 9.81, the textbook
        // launch speed is the square root of 98.1, about 9.9.
        Console.WriteLine("Launch velocity from (0,0,0) to (10,0,0) at 45 degrees: " + MathUtilities.GetRigidBodyForceToHitPoint(Vector3.zero, new Vector3(10, 0, 0), 45));
    }

    /// <summary>A 20 x 20 floor, a wall 3 high from z -5 to 5 across its middle and a low wall along its east side.</summary>
    static void BuildLevel()
    {
        // Each box is centred on its position and size gives its full extents. So the floor's top
        // is at y 0, the middle wall fills x -0.5 to 0.5, y 0 to 3 and z -5 to 5, and the low wall
        // fills x 10 to 11 and y 0 to 1.2.
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        Box("Wall", new Vector3(0, 1.5f, 0), new Vector3(1, 3, 10));
        Box("Low wall", new Vector3(10.5f, 0.6f, 0), new Vector3(1, 1.2f, 20));
        // Rays from this camera look straight down, so a screen point (x, y) means the world point
        // at x and z = y; the clicks below are given that way.
        new GameObject("Main Camera").AddComponent<Camera>();
        // The navmesh keeps 0.5 from the walls, as Unity's does.
        NavMesh.Walkable.Add(new Bounds(new Vector3(-5.5f, 0, 0), new Vector3(9, 0, 20)));
        // The west and east halves stop at x -1 and x 1, and the east half also stops at x 9.5,
        // short of the low wall. The strips at z 5.5 to 10 and -10 to -5.5 overlap both halves, so
        // the halves join only around the wall's ends.
        NavMesh.Walkable.Add(new Bounds(new Vector3(5.25f, 0, 0), new Vector3(8.5f, 0, 20)));
        NavMesh.Walkable.Add(new Bounds(new Vector3(-0.25f, 0, 7.75f), new Vector3(19.5f, 0, 4.5f)));
        NavMesh.Walkable.Add(new Bounds(new Vector3(-0.25f, 0, -7.75f), new Vector3(19.5f, 0, 4.5f)));
    }

    /// <summary>
    /// The box stays on layer 0, which is bit value 1 in a layer mask.
    /// </summary>
    static void Box(string name, Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
    }

    static NavigationManager EditNavigationMap()
    {
        Section("Navigation editor");
        // The manager must exist before CreateEditor, which picks the editor class by the target's
        // type.
        Editor editor = Editor.CreateEditor(new GameObject("Inspected").AddComponent<NavigationManager>());
        // FindObjectOfType gives the first NavigationManager among the scene's components, here
        // the one just added, since BuildLevel placed none.
        NavigationManager manager = UnityEngine.Object.FindObjectOfType<NavigationManager>();
        Inspect(editor, "Add");
        // (-5, 2) and (5, 2) lie on either side of the middle wall, and (-5, 8) lies north of the
        // wall's end at z 5.
        foreach (Vector2 point in new[] { new Vector2(-5, 2), new Vector2(5, 2), new Vector2(-5, 8) })
        {
            SceneClick(editor, point);
        }
        Inspect(editor, "Intersection");
        // Both points lie at z -8, south of the wall's end at z -5, in the strip that joins the
        // two halves.
        SceneClick(editor, new Vector2(-5, -8));
        SceneClick(editor, new Vector2(5, -8));
        Inspect(editor, "Doorway");
        // (0, -8) sits in the gap south of the wall, between the two points just clicked.
        SceneClick(editor, new Vector2(0, -8));
        Console.WriteLine("Placed " + manager.Nodes.Count + " nodes by clicks");
        Inspect(editor, "Remove");
        // The click lands 0.5 from the node placed at (-5, 8), not on it.
        SceneClick(editor, new Vector2(-5, 8.5f));
        Console.WriteLine("Removed the node at (-5, 8): " + manager.Nodes.Count + " nodes left");
        Console.WriteLine("Inspector: " + Inspect(editor, "Save Nav Map"));
        // With no answers queued, each dialog returns as if ok were pressed.
        Console.WriteLine("Dialogs: " + string.Join(" / ", StandIn.Dialogs));
        StandIn.Send(editor, "OnDisable");

        // CreateAsset names an asset after its file, so the name plus .asset rebuilds the file
        // name in this folder.
        string file = "Assets/Data/Navigation/" + manager.Data.name + ".asset";
        // The file is read into a fresh instance because LoadAssetAtPath would hand back the kept
        // object, not what was written to disk.
        NavigationMapData saved = ScriptableObject.CreateInstance<NavigationMapData>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(file), saved);
        Console.WriteLine("Saved map " + file + ":");
        for (int i = 0; i < saved.Nodes.Count; i++)
        {
            Console.WriteLine("  " + i + " " + saved.Nodes[i].NodeType + " " + saved.Nodes[i].Position + " linked to " + string.Join(", ", saved.Nodes[i].ConnectedNodes));
        }
        return manager;
    }

    static string Inspect(Editor editor, params string[] clicks)
    {
        // Shown is cleared first, so the result holds only what this one draw added; the clicks
        // are queued before the draw.
        StandIn.Shown.Clear();
        StandIn.Clicks.AddRange(clicks);
        editor.OnInspectorGUI();
        return string.Join(" | ", StandIn.Shown);
    }

    static void SceneClick(Editor editor, Vector2 point)
    {
        Event.current = new Event { type = EventType.MouseDown, button = 0, mousePosition = point };
        StandIn.Send(editor, "OnSceneGUI");
    }

    static void PlayNavigation(NavigationManager manager)
    {
        Section("Navigation at run time");
        // Awake and Start are sent here in Unity's order, since AddComponent sends neither.
        StandIn.Send(manager, "Awake");
        StandIn.Send(manager, "Start");
        // The two ends face each other across the middle wall, so no straight path joins them.
        manager.GetPath(new Vector3(-5, 0, 2), new Vector3(5, 0, 2), out List<Node> path);
        Console.WriteLine("Path around the wall: " + string.Join(" -> ", path.Select(n => n.NodeType + " " + n.Position)));

        GameObject walker = new GameObject("Walker");
        walker.transform.position = new Vector3(-5, 0, 2);
        NavigationTest test = walker.AddComponent<NavigationTest>();
        Input.mousePosition = new Vector3(5, 2, 0);
        // GetMouseButtonDown(0) is true only while buttonDown is 0, so the click counts on this
        // one frame alone.
        Input.buttonDown = 0;
        Time.deltaTime = 0.05f;
        StandIn.Send(test, "Update");
        Input.buttonDown = -1;
        // 400 frames of 0.05 give the walker 20 seconds of simulated time.
        for (int frame = 0; frame < 400; frame++)
        {
            StandIn.Send(test, "Update");
        }
        Console.WriteLine("Walker clicked to (5, 2) stopped at " + walker.transform.position);
    }

    static void ShowNavigationData(NavigationMapData map)
    {
        Section("Navigation data");
        string json = NavigationUtilities.ConvertScriptableObjectToJson(map);
        Console.WriteLine("Map as JSON: " + json);
        NavigationMapData read = NavigationUtilities.ConvertJsonToMapData(json);
        Console.WriteLine("Read back: " + string.Join("; ", read.Nodes.Select(n => n.NodeType + " " + n.Position + " -> " + string.Join(",", n.ConnectedNodes))));
        // graph[0] below needs at least one node in the map, or the index throws.
        List<Node> graph = NavigationUtilities.ConvertNodeDataToNode(read.Nodes);
        Console.WriteLine("As a graph, node 0 links to: " + string.Join(", ", graph[0].ConnectedNodes.Select(n => n.Position)));
        Console.WriteLine("Graph stored again: " + string.Join("; ", NavigationUtilities.ConvertNodesToData(graph).Select(n => string.Join(",", n.ConnectedNodes))));
    }

    static CoverManager BakeCover()
    {
        Section("Cover baking");
        GameObject holder = new GameObject("CoverManager");
        CoverManager coverManager = holder.AddComponent<CoverManager>();
        coverManager.CoverBakeSettings = ScriptableObject.CreateInstance<CoverBakeSettings>();
        coverManager.CoverBakeSettings.SafeMask = 1;
        coverManager.CoverCellBounds = holder.AddComponent<MeshRenderer>();
        // The bounds span x and z from -10 to 10 and y from -1 to 1: the whole floor and the lower
        // parts of both walls.
        coverManager.CoverCellBounds.bounds = new Bounds(Vector3.zero, new Vector3(20, 2, 20));

        // The menu method is found by its path through reflection; if none matches, nothing runs
        // and the false result is ignored.
        EditorApplication.ExecuteMenuItem("PrivaVik/AI/Bake Cover");
        // GetWindow returns the CoverBaker window if the menu item opened one, otherwise a new
        // one.
        EditorWindow window = EditorWindow.GetWindow(typeof(CoverBaker));
        StandIn.Clicks.Add("Cover Bake");
        StandIn.Send(window, "OnGUI");
        // Last throws when no dialog was recorded.
        Console.WriteLine("Dialog: " + StandIn.Dialogs.Last());
        foreach (CoverPointData point in coverManager.Data.CoverCells.SelectMany(c => c.CoverPoints))
        {
            Console.WriteLine("  " + Describe(point));
        }
        return coverManager;
    }

    static void PlayCover(CoverManager coverManager)
    {
        Section("Cover at run time");
        string json = CoverUtilities.ConvertScriptableObjectToJson(coverManager.Data);
        // Data is replaced by the read-back copy before Awake and Start, so the run works from the
        // JSON rather than the baked object.
        coverManager.Data = CoverUtilities.ConvertCoverMapJsonToScriptableObject(json);
        Console.WriteLine("Cover map read back from " + json.Length + " characters of JSON: " + coverManager.Data.CoverCells.Count + " cells");
        StandIn.Send(coverManager, "Awake");
        StandIn.Send(coverManager, "Start");
        // The low wall at x 10 to 11 stands between the agent and the attacker on the line z 0.
        Vector3 agent = new Vector3(6, 0, 0), attacker = new Vector3(14, 0, 0);
        CoverPointData first = coverManager.GetBestCoverPoint(agent, attacker, 1, true, false);
        Console.WriteLine("Best cover for the agent at " + agent + " from the attacker at " + attacker + ": " + Describe(first));
        coverManager.SetCoverPointOccupation(first, true);
        Console.WriteLine("With that point occupied: " + Describe(coverManager.GetBestCoverPoint(agent, attacker, 1, true, false)));
    }

    static string Describe(CoverPointData point)
    {
        // A null point gives "none", so a query that finds no point still prints.
        return point == null ? "none" : "at " + point.Position + " facing " + point.CoverDirection + " angle " + point.CoverAngle + " cover " + point.CoverType + " shoot " + point.ShootType;
    }

    static void Section(string title)
    {
        Console.WriteLine();
        Console.WriteLine("== " + title + " ==");
    }
}

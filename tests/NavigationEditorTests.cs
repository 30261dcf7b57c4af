/*
 * Drives the NavigationManager inspector and scene view the way a user would: buttons are clicked
 * through Level.Inspect, and scene clicks are mouse-down events that place or pick nodes on the
 * floor. Each test opens its own scene, so its map asset is named after that scene and kept in
 * Assets/Data/Navigation. The checks read what the editor shows, draws and asks through StandIn,
 * and the nodes and links of the manager. A mode button such as Add, Remove or Connections is
 * clicked in an Inspect pass before the scene clicks that depend on it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Onward.AI.Navigation;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NavigationEditorTests
    {
        /// <summary>
        /// Expected dialog texts, the title followed by the message after a colon.
        /// </summary>
        const string MapSaved = "Saved: The AI navigation map has been saved.";
        const string SceneSaved = "Saved: The scene and AI navigation map has been saved.";

        /// <summary>A scene with a floor and a NavigationManager, and its inspector open.</summary>
        static Editor Open(string scene, out NavigationManager manager)
        {
            // Creating the editor is enough to make and save the map of the scene, as the first
            // test checks.
            Level.New(scene);
            Level.Floor();
            manager = new GameObject("NavigationManager").AddComponent<NavigationManager>();
            return Editor.CreateEditor(manager);
        }

        /// <summary>
        /// The mouse position carries the world x and z of the click, and the tests find the placed
        /// node at (x, 0, z).
        /// </summary>
        static void Click(Editor editor, float x, float z) => Level.SceneEvent(editor, EventType.MouseDown, x, z);

        static void Place(Editor editor, params (float x, float z)[] points)
        {
            // Add mode stays on after this pass, so later clicks keep placing nodes of the last
            // chosen type.
            Level.Inspect(editor, "Add");
            foreach ((float x, float z) in points)
            {
                Click(editor, x, z);
            }
        }

        /// <summary>
        /// Single throws unless exactly one node sits at that exact point, so duplicates fail here
        /// too.
        /// </summary>
        static Node At(NavigationManager manager, float x, float z) => manager.Nodes.Single(n => n.Position == new Vector3(x, 0, z));

        static bool Linked(NavigationManager manager, (float, float) a, (float, float) b)
        {
            Node one = At(manager, a.Item1, a.Item2), two = At(manager, b.Item1, b.Item2);
            bool there = one.ConnectedNodes.Contains(two);
            // Links must be two-way; a one-sided link fails the test here instead of returning.
            Assert.Equal(there, two.ConnectedNodes.Contains(one));
            return there;
        }

        [Fact]
        public void OpeningCreatesTheSceneMapAndShowsTheModes()
        {
            Editor editor = Open("EdOpen", out NavigationManager manager);
            Assert.Equal("nav_map_EdOpen", manager.Data.name);
            Assert.True(File.Exists("Assets/Data/Navigation/nav_map_EdOpen.asset"));
            // Exactly one dialog so far: opening made the map and saved it together with the
            // scene.
            Assert.Equal(new[] { SceneSaved }, StandIn.Dialogs);
            Level.Inspect(editor);
            Assert.Contains("Current Loaded Map Data: nav_map_EdOpen", StandIn.Shown);
            // Buttons show up in StandIn.Shown wrapped in square brackets.
            foreach (string button in new[] { "Save Nav Map", "Save Scene And Nav Map", "Edit", "Add", "Remove", "Connections", "LoadAndCreate", "Settings" })
            {
                Assert.Contains("[" + button + "]", StandIn.Shown);
            }
            Place(editor, (0, 0));
            Level.Inspect(editor, "Save Nav Map");

            // The map of the scene is loaded when it exists; a scene with no manager gets one.
            Level.New("EdOpen");
            // The inspected manager now stands outside the scene, as a prefab's would.
            Editor.CreateEditor(manager);
            // The new scene had no manager, so opening the editor created one, which loaded the
            // map saved above with its single node.
            NavigationManager created = Object.FindObjectOfType<NavigationManager>();
            Assert.Equal("NavigationManager", created.gameObject.name);
            Assert.Equal("nav_map_EdOpen", created.Data.name);
            Assert.Single(created.Nodes);
        }

        [Fact]
        public void AddPlacesNodesOfTheChosenTypeAndLinksThemByTheRules()
        {
            Editor editor = Open("EdAdd", out NavigationManager manager);
            // The wall spans x 4 to 16 at z 5 and is 3 high; the kerb stands at x 30 and is only 1
            // high.
            Level.Box("Wall", new Vector3(10, 1.5f, 5), new Vector3(12, 3, 1));
            Level.Box("Kerb", new Vector3(30, 0.5f, 0), new Vector3(1, 1, 4));
            // Add mode with the Cover type; the second click links (0, 0) and (20, 0), 20 apart,
            // which the default settings allow.
            Level.Inspect(editor, "Add", "Cover");
            Click(editor, 0, 0);
            Click(editor, 20, 0);
            Assert.True(Linked(manager, (0, 0), (20, 0)));
            Level.Inspect(editor, "Doorway");
            // Within the angle of the link 0-20 from both ends, and nearer: it takes that link's place.
            Click(editor, 10, 0);
            Assert.True(Linked(manager, (0, 0), (10, 0)));
            Assert.True(Linked(manager, (10, 0), (20, 0)));
            Assert.False(Linked(manager, (0, 0), (20, 0)));
            // Behind the wall from all three; the kerb is under the connection height.
            Click(editor, 10, 10);
            Assert.Empty(At(manager, 10, 10).ConnectedNodes);
            // (35, 0) links to (20, 0) across the kerb.
            Click(editor, 35, 0);
            Assert.True(Linked(manager, (20, 0), (35, 0)));

            // (1, 1) lies within the minimum placement distance of (0, 0) and (100, 100) is off
            // the 80 x 80 floor, so neither click adds a node.
            Click(editor, 1, 1);
            Click(editor, 100, 100);
            Assert.Equal(5, manager.Nodes.Count);
            // Types follow the order of placement: two Cover nodes before Doorway was chosen, then
            // three Doorway nodes.
            Assert.Equal(new[] { NodeTypes.Cover, NodeTypes.Cover, NodeTypes.Doorway, NodeTypes.Doorway, NodeTypes.Doorway }, manager.Nodes.Select(n => n.NodeType));
            Level.Inspect(editor);
            foreach (string type in new[] { "Path", "Cover", "Open", "Intersection", "ChokePoint", "OverWatch" })
            {
                Assert.Contains("[" + type + "]", StandIn.Shown);
            }
            // The chosen type shows as a label between dashes instead of a button, and no Count
            // button is shown.
            Assert.Contains("- Doorway -", StandIn.Shown);
            Assert.DoesNotContain("[Count]", StandIn.Shown);
        }

        [Fact]
        public void RemoveTakesTheNearNodeAndLinksItsNeighboursAgain()
        {
            Editor editor = Open("EdRemove", out NavigationManager manager);
            Place(editor, (0, 0), (10, 0), (20, 0));
            Level.Inspect(editor, "Remove");
            Assert.Contains("Click to remove a node.", StandIn.Shown);
            // (5, 5) is about 7.07 from both (0, 0) and (10, 0), outside the default remove
            // radius, so nothing is removed.
            Click(editor, 5, 5);
            Assert.Equal(3, manager.Nodes.Count);
            // (10.5, 1) is about 1.1 from (10, 0), and that node goes.
            Click(editor, 10.5f, 1);
            Assert.Equal(2, manager.Nodes.Count);
            // The neighbours of the removed node are linked again, and (0, 0) keeps only that one
            // link.
            Assert.True(Linked(manager, (0, 0), (20, 0)));
            Assert.Single(At(manager, 0, 0).ConnectedNodes);
        }

        [Fact]
        public void ConnectionsSelectAndToggleLinksWhileSpaceIsHeld()
        {
            Editor editor = Open("EdConnections", out NavigationManager manager);
            Place(editor, (0, 0), (10, 0), (20, 0));
            Level.Inspect(editor, "Connections");
            // The click picks the nearest node, (0, 0), and marks it with a green unit wire cube
            // at once, without a Repaint event.
            Click(editor, 1, 1);
            Assert.Contains("Handles.WireCube (0.00, 0.00, 0.00) (1.00, 1.00, 1.00) RGBA(0.000, 1.000, 0.000, 1.000)", StandIn.Drawn);
            Level.SceneEvent(editor, EventType.KeyDown, key: KeyCode.Space);
            // With Space held, a click toggles the link between the selected node and the clicked
            // one: 0-20, absent because 10 stood between, is added and 0-10 is taken away.
            Click(editor, 19, 0);
            Click(editor, 11, 0);
            Level.SceneEvent(editor, EventType.KeyUp, key: KeyCode.Space);
            Assert.True(Linked(manager, (0, 0), (20, 0)));
            Assert.False(Linked(manager, (0, 0), (10, 0)));

            // Without Space a click on the selected node deselects it.
            Click(editor, 0, 1);
            StandIn.Drawn.Clear();
            Level.SceneEvent(editor, EventType.Repaint);
            // After deselecting, a repaint draws no selection cube and the links stay as they
            // were.
            Assert.DoesNotContain(StandIn.Drawn, d => d.StartsWith("Handles.WireCube"));
            Assert.True(Linked(manager, (0, 0), (20, 0)));

            // With Space held and none selected, a click selects.
            Level.SceneEvent(editor, EventType.KeyDown, key: KeyCode.Space);
            Click(editor, 10, 1);
            Assert.Contains(StandIn.Drawn, d => d.StartsWith("Handles.WireCube (10.00, 0.00, 0.00)"));
        }

        [Fact]
        public void EditDeletesAllOnYesAndRebuildsConnections()
        {
            Editor editor = Open("EdEdit", out NavigationManager manager);
            Place(editor, (0, 0), (10, 0), (20, 0));
            Node a = At(manager, 0, 0), b = At(manager, 10, 0), c = At(manager, 20, 0);
            // The links are changed by hand against the rules: a-b cut and a-c added.
            a.ConnectedNodes.Remove(b);
            b.ConnectedNodes.Remove(a);
            a.ConnectedNodes.Add(c);
            c.ConnectedNodes.Add(a);
            // Rebuild Connections in Edit mode drops those links and applies the rules again, so
            // a-b is back and a-c is gone with b between them.
            Level.Inspect(editor, "Edit", "Rebuild Connections");
            Assert.True(Linked(manager, (0, 0), (10, 0)));
            Assert.False(Linked(manager, (0, 0), (20, 0)));

            // The queued false answers No, so the first Delete keeps all three nodes; the second
            // press has no answer queued and the nodes are deleted.
            StandIn.DialogAnswers.Enqueue(false);
            Level.Inspect(editor, "Delete all points");
            Assert.Equal(3, manager.Nodes.Count);
            Level.Inspect(editor, "Delete all points");
            Assert.Empty(manager.Nodes);
            // Both presses asked the same confirmation.
            Assert.Equal(2, StandIn.Dialogs.Count(d => d == "Delete All Nodes: Are you sure you want to delete all of the nodes?"));
        }

        [Fact]
        public void LoadPicksAnotherMapAndCreateMakesANewOne()
        {
            Editor editor = Open("EdLoad", out NavigationManager manager);
            // Kept so the load below can bring back its two saved nodes.
            NavigationMapData first = manager.Data;
            Place(editor, (0, 0), (10, 0));
            Level.Inspect(editor, "Save Nav Map");

            Level.Inspect(editor, "LoadAndCreate");
            // The text field is found by its label; the typed name gets the nav_map_ prefix.
            StandIn.Typed["Map name:     nav_map_"] = "EdLoadOther";
            // Create makes an empty map, writes its asset, saves the scene and makes the new map
            // the manager's data.
            Level.Inspect(editor, "Create");
            Assert.Equal("nav_map_EdLoadOther", manager.Data.name);
            Assert.Empty(manager.Nodes);
            Assert.True(File.Exists("Assets/Data/Navigation/nav_map_EdLoadOther.asset"));
            Assert.Contains(SceneSaved, StandIn.Dialogs);
            Assert.Contains("SaveScene EdLoad", StandIn.SceneCalls);

            NavigationMapData other = manager.Data;
            StandIn.Typed["Map name:     nav_map_"] = "EdLoad";
            Level.Inspect(editor, "Create");
            // A name whose asset already exists is refused with a dialog, and the current data is
            // kept.
            Assert.StartsWith("Failed!: A nav map with the name (nav_map_EdLoad) already exists.", StandIn.Dialogs.Last());
            Assert.Same(other, manager.Data);

            // The changes to the current map are saved on Yes; the picked map's nodes are loaded.
            Place(editor, (5, 5));
            Level.Inspect(editor, "LoadAndCreate");
            // An object typed into the Data field is loaded on the next pass.
            StandIn.Typed["Data"] = first;
            Level.Inspect(editor);
            // [^2] is the second-to-last dialog, the save prompt; with no answer queued it counts
            // as Yes, so the other map keeps its one new node.
            Assert.Equal("Load Data: Do you want to save your changes to:nav_map_EdLoadOther?", StandIn.Dialogs[^2]);
            Assert.Single(other.Nodes);
            Assert.Same(first, manager.Data);
            Assert.Equal(2, manager.Nodes.Count);
        }

        [Fact]
        public void TypedSettingsAreTheOnesUsed()
        {
            Editor editor = Open("EdSettings", out NavigationManager manager);
            // The kerb is 1 high and crosses z 8 to 12 at x 11, between (10, 10) and (12, 10).
            Level.Box("Kerb", new Vector3(11, 0.5f, 10), new Vector3(0.5f, 1, 4));
            Level.Inspect(editor, "Settings");
            // Each typed value fills the field with that label on the next Inspect pass; the Auto
            // Save toggle is found by its OFF label.
            StandIn.Typed["Minimum Placement Distance"] = 1f;
            StandIn.Typed["Maximum Connection Distance"] = 8f;
            StandIn.Typed["Angle For Connection"] = 100f;
            StandIn.Typed["Height Of Connection Check"] = 0.5f;
            StandIn.Typed["Remove Radius"] = 5f;
            StandIn.Typed["Auto Save: OFF"] = true;
            StandIn.Typed["Line Size"] = 4f;
            Level.Inspect(editor);
            // After the second pass the toggle shows its ON label.
            Level.Inspect(editor);
            Assert.Contains("Auto Save: ON True", StandIn.Shown);

            // All six are placed with a minimum placement distance of 1; the closest pair, (10,
            // 10) and (12, 10), is 2 apart.
            Place(editor, (0, 0), (6, 0), (0, 6), (-9, 0), (10, 10), (12, 10));
            Assert.Equal(6, manager.Nodes.Count);
            Assert.True(Linked(manager, (0, 0), (6, 0)));
            // 90 degrees from the link 0-6 at (0, 0): within the angle, and not nearer.
            Assert.False(Linked(manager, (0, 0), (0, 6)));
            // (-9, 0) is 9 away, past the maximum connection distance of 8.
            Assert.False(Linked(manager, (0, 0), (-9, 0)));
            // The kerb's top at 1 is above the check height of 0.5, so it blocks this link.
            Assert.False(Linked(manager, (10, 10), (12, 10)));
            // With auto save on, each placement saves the map once, giving six dialogs.
            Assert.Equal(6, StandIn.Dialogs.Count(d => d == MapSaved));

            Level.Inspect(editor, "Remove");
            // (10, 14) is 4 from (10, 10) and about 4.47 from (12, 10), both within radius 5; one
            // node goes and the removal saves a seventh time, leaving 5 nodes in the data.
            Click(editor, 10, 14);
            Assert.Equal(5, manager.Nodes.Count);
            Assert.Equal(7, StandIn.Dialogs.Count(d => d == MapSaved));
            Assert.Equal(5, manager.Data.Nodes.Count);

            StandIn.Drawn.Clear();
            Level.SceneEvent(editor, EventType.Repaint);
            // Links are drawn 0.15 above the nodes with the typed line size of 4.
            Assert.Contains(StandIn.Drawn, d => d.StartsWith("Handles.DottedLine (0.00, 0.15, 0.00) (6.00, 0.15, 0.00) 4 "));
        }

        [Fact]
        public void SaveWritesTheMapFileAndClosingWritesData()
        {
            Editor editor = Open("EdSave", out NavigationManager manager);
            // OverWatch nodes at three corners of a 10 by 10 square; (0, 0) links to both others,
            // which the two connections of the first saved node confirm below.
            Level.Inspect(editor, "Add", "OverWatch");
            Click(editor, 0, 0);
            Click(editor, 10, 0);
            Click(editor, 0, 10);
            Level.Inspect(editor, "Save Nav Map");
            Assert.Equal(MapSaved, StandIn.Dialogs.Last());

            NavigationMapData read = ScriptableObject.CreateInstance<NavigationMapData>();
            // The asset file holds the map as JsonUtility JSON; reading it back must match the
            // JSON of the current nodes after conversion.
            JsonUtility.FromJsonOverwrite(File.ReadAllText("Assets/Data/Navigation/nav_map_EdSave.asset"), read);
            List<NodeData> expected = NavigationUtilities.ConvertNodesToData(manager.Nodes);
            Assert.Equal(JsonUtility.ToJson(new NavigationMapData { Nodes = expected }), JsonUtility.ToJson(read));
            Assert.Equal(3, read.Nodes.Count);
            Assert.Equal(2, read.Nodes[0].ConnectedNodes.Count);

            StandIn.SceneCalls.Clear();
            Level.Inspect(editor, "Save Scene And Nav Map");
            Assert.Equal(SceneSaved, StandIn.Dialogs.Last());
            // The scene is marked dirty first and then saved.
            Assert.Equal(new[] { "MarkSceneDirty EdSave", "SaveScene EdSave" }, StandIn.SceneCalls);

            // Still in Add mode, so a fourth node is placed; no button saves it, yet disabling the
            // editor writes it into the data.
            Click(editor, 20, 20);
            StandIn.Send(editor, "OnDisable");
            Assert.Equal(4, manager.Data.Nodes.Count);

            // Closing after the Data field was cleared.
            StandIn.Send(editor, "OnEnable");
            Level.Inspect(editor, "LoadAndCreate");
            StandIn.Typed["Data"] = null;
            Level.Inspect(editor);
            // Disabling with no Data set must not throw; nothing else is checked.
            StandIn.Send(editor, "OnDisable");
        }

        [Fact]
        public void SceneDrawingShowsEachTypeAndTheSelection()
        {
            Editor editor = Open("EdDraw", out NavigationManager manager);
            // Labels and colours follow NodeTypes values 0 to 6; the label of OverWatch is written
            // with a space.
            string[] labels = { "Path", "Cover", "Open", "Intersection", "ChokePoint", "Over Watch", "Doorway" };
            string[] colours =
            {
                "RGBA(0.690, 1.000, 1.000, 1.000)", "RGBA(0.000, 1.000, 0.000, 1.000)", "RGBA(1.000, 0.020, 0.000, 1.000)",
                "RGBA(1.000, 0.940, 0.050, 1.000)", "RGBA(1.000, 0.450, 0.000, 1.000)", "RGBA(0.000, 0.560, 1.000, 1.000)",
                "RGBA(0.580, 0.000, 1.000, 1.000)"
            };
            // One node of each type, 5 apart along x, in enum order.
            for (int i = 0; i < 7; i++)
            {
                Level.Inspect(editor, "Add", ((NodeTypes)i).ToString());
                Click(editor, i * 5, 0);
            }
            StandIn.Drawn.Clear();
            Level.SceneEvent(editor, EventType.Repaint);
            for (int i = 0; i < 7; i++)
            {
                Vector3 position = new Vector3(i * 5, 0, 0);
                Assert.Contains($"Handles.Label {position} {labels[i]}", StandIn.Drawn);
                Assert.Contains($"Handles.Sphere {position} 0.5 {colours[i]}", StandIn.Drawn);
            }
            // The link 0-5 is drawn from the Path node in the Path colour with the default line
            // size of 10.
            Assert.Contains("Handles.DottedLine (0.00, 0.15, 0.00) (5.00, 0.15, 0.00) 10 RGBA(0.690, 1.000, 1.000, 1.000)", StandIn.Drawn);

            Level.Inspect(editor, "Connections");
            Click(editor, 0, 0);
            StandIn.Drawn.Clear();
            Level.SceneEvent(editor, EventType.Repaint);
            Assert.Contains("Handles.DottedLine (0.00, 0.15, 0.00) (5.00, 0.15, 0.00) 10 RGBA(0.690, 1.000, 1.000, 1.000)", StandIn.Drawn);
            // With (0, 0) selected in Connections mode its own line keeps full colour, while the
            // line from the Cover node back to it is drawn in Cover green at alpha 0.2.
            Assert.Contains("Handles.DottedLine (5.00, 0.15, 0.00) (0.00, 0.15, 0.00) 10 RGBA(0.000, 1.000, 0.000, 0.200)", StandIn.Drawn);
            Assert.Contains("Handles.WireCube (0.00, 0.00, 0.00) (1.00, 1.00, 1.00) RGBA(0.000, 1.000, 0.000, 1.000)", StandIn.Drawn);
        }
    }
}

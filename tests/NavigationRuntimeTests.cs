/*
 * Checks the NavigationManager at play time. Maps are built in code as NodeData lists, handed to a
 * new manager and started by sending Awake and Start, after which Nodes and NodesByType are
 * filled. Tests then call path finding, closest-node and radius queries and the sight check, with
 * boxes as walls, and finally drive NavigationTest, a walker that follows a clicked path frame by
 * frame.
 */
using System.Collections.Generic;
using System.Linq;
using Onward.AI.Navigation;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NavigationRuntimeTests
    {
        /// <summary>A started manager whose map has these nodes, links given as index pairs.</summary>
        static NavigationManager Manager(Vector3[] positions, NodeTypes[] types, params (int, int)[] links)
        {
            // NodeData links are indices into the list, so each link is added at both ends by
            // index; types needs at least as many entries as positions.
            NavigationMapData map = ScriptableObject.CreateInstance<NavigationMapData>();
            for (int i = 0; i < positions.Length; i++)
            {
                map.Nodes.Add(new NodeData { Position = positions[i], NodeType = types[i] });
            }
            foreach ((int a, int b) in links)
            {
                map.Nodes[a].ConnectedNodes.Add(b);
                map.Nodes[b].ConnectedNodes.Add(a);
            }
            NavigationManager manager = new GameObject("NavigationManager").AddComponent<NavigationManager>();
            manager.Data = map;
            // Awake then Start, sent in the order the engine would call them.
            Level.Send(manager, "Awake", "Start");
            return manager;
        }

        static NodeTypes[] Paths(int count) => Enumerable.Repeat(NodeTypes.Path, count).ToArray();

        /// <summary>From (0,0,0) to (20,0,0) by a north branch (z 5) and a south branch (z -5), north linked first.</summary>
        static NavigationManager TwoBranches()
        {
            Vector3[] positions =
            {
                new Vector3(0, 0, 0), new Vector3(5, 0, 5), new Vector3(15, 0, 5),
                new Vector3(5, 0, -5), new Vector3(15, 0, -5), new Vector3(20, 0, 0)
            };
            // Both branches are equally long, 7.07 + 10 + 7.07; node 0 lists node 1 before node 3,
            // and GetPath takes the north branch when nothing else tells them apart.
            return Manager(positions, Paths(6), (0, 1), (0, 3), (1, 2), (3, 4), (2, 5), (4, 5));
        }

        [Fact]
        public void StartSortsTheNodesByType()
        {
            Level.New("NavStart");
            NavigationManager manager = Manager(new[] { Vector3.zero, new Vector3(5, 0, 0), new Vector3(9, 0, 0) },
                new[] { NodeTypes.Doorway, NodeTypes.Cover, NodeTypes.Doorway });

            Assert.Equal(3, manager.Nodes.Count);
            // Each of the 7 types has an entry, empty where no node has it, and nodes keep their
            // list order within a type.
            Assert.Equal(7, manager.NodesByType.Count);
            Assert.Equal(new[] { manager.Nodes[0], manager.Nodes[2] }, manager.NodesByType[NodeTypes.Doorway]);
            Assert.Equal(new[] { manager.Nodes[1] }, manager.NodesByType[NodeTypes.Cover]);
            Assert.Empty(manager.NodesByType[NodeTypes.ChokePoint]);
        }

        [Fact]
        public void WithoutDataStartAndGetPathLogAndFail()
        {
            Level.New("NavNoData");
            NavigationManager manager = new GameObject("NavigationManager").AddComponent<NavigationManager>();
            Level.Send(manager, "Awake", "Start");
            // Without data Start leaves NodesByType null, and GetPath returns false with an empty
            // list rather than null; each call logs the error once, naming the scene.
            Assert.Null(manager.NodesByType);
            Assert.False(manager.GetPath(Vector3.zero, Vector3.one, out List<Node> path));
            Assert.Empty(path);
            Assert.Equal(2, StandIn.Logs.Count(l => l == "[Error] Navigation Manager is missing navigation data. NavNoData"));
        }

        [Fact]
        public void GetPathFollowsLinksFromTheClosestNodes()
        {
            Level.New("NavPath");
            NavigationManager manager = TwoBranches();
            List<Node> nodes = manager.Nodes;

            // (-1, 0, 0.5) is closest to node 0 and (21, 0, 0) to node 5; the path runs between
            // those nodes, not from the exact points.
            Assert.True(manager.GetPath(new Vector3(-1, 0, 0.5f), new Vector3(21, 0, 0), out List<Node> path));
            Assert.Equal(new[] { nodes[0], nodes[1], nodes[2], nodes[5] }, path);

            // With includeExactEnd a fifth node of type Path is added at the exact end, after node
            // 5.
            Assert.True(manager.GetPath(new Vector3(-1, 0, 0), new Vector3(21, 0, 1), out path, includeExactEnd: true));
            Assert.Equal(5, path.Count);
            Assert.Equal(nodes[5], path[3]);
            Assert.Equal(new Vector3(21, 0, 1), path[4].Position);
            Assert.Equal(NodeTypes.Path, path[4].NodeType);
        }

        [Fact]
        public void GetPathFailsOnOneNodeAndBetweenSeparateGroups()
        {
            Level.New("NavPathFails");
            NavigationManager manager = Manager(new[] { Vector3.zero, new Vector3(5, 0, 0), new Vector3(20, 0, 0), new Vector3(25, 0, 0) },
                Paths(4), (0, 1), (2, 3));
            // Both points are closest to node 0, which gives no path; the second request joins two
            // groups with no link between them.
            Assert.False(manager.GetPath(new Vector3(0, 0, 1), new Vector3(1, 0, 0), out _));
            Assert.False(manager.GetPath(Vector3.zero, new Vector3(25, 0, 0), out _));
        }

        [Fact]
        public void GetPathTakesTheBranchHiddenFromTheAvoidedLocation()
        {
            Level.New("NavAvoid");
            // Hides the south branch from (10, 0, 20).
            Level.Box("Wall", new Vector3(10, 1.5f, -1.5f), new Vector3(16, 3, 1));
            NavigationManager manager = TwoBranches();
            List<Node> nodes = manager.Nodes;

            Assert.True(manager.GetPath(Vector3.zero, new Vector3(20, 0, 0), out List<Node> path));
            Assert.Equal(new[] { nodes[0], nodes[1], nodes[2], nodes[5] }, path);
            // Avoiding (10, 0, 20): the wall from x 2 to 18 at z -2 to -1 hides the south branch,
            // which is taken instead of the north one in plain view.
            Assert.True(manager.GetPath(Vector3.zero, new Vector3(20, 0, 0), out path, new Vector3(10, 0, 20)));
            Assert.Equal(new[] { nodes[0], nodes[3], nodes[4], nodes[5] }, path);
        }

        [Fact]
        public void NodeQueries()
        {
            Level.New("NavQueries");
            // The wall spans x 1.5 to 2.5 and z -2 to 2, between the origin and node 0 three units
            // away.
            Level.Box("Wall", new Vector3(2, 1.5f, 0), new Vector3(1, 3, 4));
            NavigationManager manager = Manager(
                new[] { new Vector3(3, 0, 0), new Vector3(-3, 0, 4), new Vector3(0, 0, -8), new Vector3(0, 0, 9) },
                new[] { NodeTypes.Cover, NodeTypes.Cover, NodeTypes.Open, NodeTypes.Cover });
            List<Node> nodes = manager.Nodes;

            // The closest node stands behind the wall, so the closest one in sight is given.
            Assert.Same(nodes[1], manager.GetClosestNode(Vector3.zero));
            // With the sight check off, node 0 is closest at distance 3.
            Assert.Same(nodes[0], manager.GetClosestNode(Vector3.zero, out float distance, false));
            Assert.Equal(3f, distance, 4);
            Assert.Same(nodes[2], manager.GetClosestNodeOfType(NodeTypes.Open, new Vector3(0, 0, 5)));
            Assert.Null(manager.GetClosestNodeOfType(NodeTypes.Doorway, Vector3.zero));
            // Node 1 at (-3, 0, 4) is exactly 5 away and is still included.
            Assert.Equal(new[] { nodes[0], nodes[1] }, manager.GetNodesWithinRadius(Vector3.zero, 5));
            // Around (0, 0, 5) node 1 is about 3.16 away and node 3 is 4 away.
            Assert.Equal(new[] { nodes[1], nodes[3] }, manager.GetNodesWithinRadiusOfAType(NodeTypes.Cover, new Vector3(0, 0, 5), 5, nodes[0]));
            // No node of the type gives null, not an empty list.
            Assert.Null(manager.GetNodesWithinRadiusOfAType(NodeTypes.ChokePoint, Vector3.zero, 50));

            // With every node hidden, the closest of all is given.
            Level.Box("Long wall", new Vector3(15, 1.5f, 0), new Vector3(1, 3, 60));
            // From (20, 0, 0) node 0 is the nearest, 17 away.
            Assert.Same(nodes[0], manager.GetClosestNode(new Vector3(20, 0, 0)));
        }

        [Fact]
        public void HasLineOfSightIsTrueWhenAWallOnTheVisibilityLayerStandsBetween()
        {
            Level.New("NavSight");
            Level.Floor();
            NavigationManager manager = Manager(new[] { new Vector3(10, 0, 0) }, Paths(1));
            // False with no wall and with the wall on layer 8; true only once the same wall is on
            // layer 0.
            Assert.False(manager.HasLineOfSight(Vector3.zero, manager.Nodes[0]));
            GameObject wall = Level.Box("Wall", new Vector3(5, 0.75f, 0), new Vector3(1, 1.5f, 4), 8);
            Assert.False(manager.HasLineOfSight(Vector3.zero, manager.Nodes[0]));
            wall.layer = 0;
            Assert.True(manager.HasLineOfSight(Vector3.zero, manager.Nodes[0]));
            // The wall is under the line, which runs 1.25 above the points.
            wall.transform.position = new Vector3(5, 0.5f, 0);
            wall.GetComponent<BoxCollider>().size = new Vector3(1, 1, 4);
            Assert.False(manager.HasLineOfSight(Vector3.zero, manager.Nodes[0]));
        }

        [Fact]
        public void WalkerWalksToAClickedPointAndStops()
        {
            Level.New("NavWalker");
            Level.Floor();
            new GameObject("Main Camera").AddComponent<Camera>();
            NavigationManager manager = TwoBranches();
            GameObject walker = new GameObject("Walker");
            NavigationTest test = walker.AddComponent<NavigationTest>();

            // A click at screen point (100, 100) hits nothing and is logged; a click at (0.5, 0.5)
            // finds no path and the walker stays at the origin.
            Frame(test, 0, new Vector3(100, 100, 0));
            Assert.Contains("no hit.", StandIn.Logs);
            Frame(test, 0, new Vector3(0.5f, 0.5f, 0));
            Assert.Contains("Path Failed...", StandIn.Logs);
            Assert.Equal(Vector3.zero, walker.transform.position);

            // This click gives a path; 300 frames of 0.05 s with no button then give the walker 15
            // seconds to follow it.
            Frame(test, 0, new Vector3(19, 1, 0));
            Assert.Contains("Path!", StandIn.Logs);
            for (int i = 0; i < 300; i++)
            {
                Frame(test, -1, Vector3.zero);
            }
            Vector3 stop = walker.transform.position;
            // The walker ends within 1 of node 5 at (20, 0, 0), and a further frame leaves it
            // where it stopped.
            Assert.True(Vector3.Distance(stop, manager.Nodes[5].Position) < 1f, "stopped at " + stop);
            Frame(test, -1, Vector3.zero);
            Assert.Equal(stop, walker.transform.position);
        }

        /// <summary>
        /// One frame: button -1 means no press, the mouse sits at the given screen point and the
        /// frame lasts 0.05 s.
        /// </summary>
        static void Frame(NavigationTest walker, int button, Vector3 mouse)
        {
            Input.buttonDown = button;
            Input.mousePosition = mouse;
            Time.deltaTime = 0.05f;
            StandIn.Send(walker, "Update");
        }
    }
}

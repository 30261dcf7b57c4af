/*
 * These tests check the conversions of navigation and cover maps. Each map goes to JSON through
 * NavigationUtilities or CoverUtilities and is read back, and every field is compared. A wrapper
 * naming an unsupported version must come back as null and log an error. The node graph is also
 * converted between object references and list indices.
 */
using System.Collections.Generic;
using Onward.AI.Cover;
using Onward.AI.Navigation;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        [Fact]
        public void NavigationMapJsonGivesBackEachNode()
        {
            Level.New("NavJson");
            NavigationMapData map = ScriptableObject.CreateInstance<NavigationMapData>();
            // Connections are indices into the map's Nodes list; for example, node 0 links to
            // nodes 1 and 2.
            map.Nodes.Add(new NodeData { Position = new Vector3(1, 2, 3), NodeType = NodeTypes.Path, ConnectedNodes = { 1, 2 } });
            map.Nodes.Add(new NodeData { Position = new Vector3(-4, 0, 5.5f), NodeType = NodeTypes.Doorway, ConnectedNodes = { 0 } });
            map.Nodes.Add(new NodeData { Position = new Vector3(7, 0, -1), NodeType = NodeTypes.OverWatch, ConnectedNodes = { 0 } });

            NavigationMapData read = NavigationUtilities.ConvertJsonToMapData(NavigationUtilities.ConvertScriptableObjectToJson(map));

            Assert.Equal(3, read.Nodes.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(map.Nodes[i].Position, read.Nodes[i].Position);
                Assert.Equal(map.Nodes[i].NodeType, read.Nodes[i].NodeType);
                Assert.Equal(map.Nodes[i].ConnectedNodes, read.Nodes[i].ConnectedNodes);
            }
        }

        [Fact]
        public void NavigationMapJsonOfAnotherVersionGivesNull()
        {
            Level.New("NavJsonVersion");
            // The wrapper carries a version number beside the nested JSON string, and version 2 is
            // refused before the nested text is read.
            Assert.Null(NavigationUtilities.ConvertJsonToMapData("{\"Version\":2,\"NavigationNodesJson\":\"{}\"}"));
            Assert.Contains("[Error] Could not deserialize data version: 2", StandIn.Logs);
        }

        [Fact]
        public void GraphIsStoredAsIndicesAndRebuiltAsReferences()
        {
            Node a = new Node { Position = new Vector3(0, 0, 0) };
            Node b = new Node { Position = new Vector3(5, 0, 0), NodeType = NodeTypes.Cover };
            Node c = new Node { Position = new Vector3(0, 0, 5), NodeType = NodeTypes.Open };
            // The third connection is a node outside the list. It is stored as -1, and the rebuilt
            // graph leaves it out, so node 0 ends up with only two links.
            a.ConnectedNodes.AddRange(new[] { b, c, new Node() });
            b.ConnectedNodes.Add(a);
            c.ConnectedNodes.Add(a);

            List<NodeData> data = NavigationUtilities.ConvertNodesToData(new List<Node> { a, b, c });
            Assert.Equal(new[] { 1, 2, -1 }, data[0].ConnectedNodes);
            Assert.Equal(new[] { 0 }, data[2].ConnectedNodes);

            // The rebuilt nodes are new objects. Assert.Same checks that each link points at the
            // shared instance in the list, not at an equal copy.
            List<Node> nodes = NavigationUtilities.ConvertNodeDataToNode(data);
            Assert.Equal(new[] { nodes[1], nodes[2] }, nodes[0].ConnectedNodes);
            Assert.Same(nodes[0], nodes[1].ConnectedNodes[0]);
            Assert.Same(nodes[0], nodes[2].ConnectedNodes[0]);
            Assert.Equal(NodeTypes.Open, nodes[2].NodeType);
            Assert.Equal(new Vector3(5, 0, 0), nodes[1].Position);
        }

        [Fact]
        public void CoverMapJsonGivesBackTheMapAndEveryPointField()
        {
            Level.New("CoverJson");
            CoverMapData map = ScriptableObject.CreateInstance<CoverMapData>();
            map.StartCellPosition = new Vector3(-10, 0, -10);
            map.CellOffsetRemainder = new Vector3(1, 2, 3);
            map.CellInterval = 10;
            CoverPointData point = new CoverPointData
            {
                Position = new Vector3(1.5f, 0, 2), CellPosition = new Vector3(0, 0, 0), CoverType = CoverType.Crouching,
                ShootType = CoverType.Standing, CoverDirection = new Vector3(1, 0, 0), CoverAngle = 75,
                StartCoverDirection = new Vector3(0.25f, 0, -0.97f), EndCoverDirection = new Vector3(0.25f, 0, 0.97f)
            };
            map.CoverCells.Add(new CoverCellData { CellPosition = Vector3.zero, CoverPoints = { point } });
            // A cell with no points must still round-trip, as an empty list.
            map.CoverCells.Add(new CoverCellData { CellPosition = new Vector3(10, 0, 0) });

            CoverMapData read = CoverUtilities.ConvertCoverMapJsonToScriptableObject(CoverUtilities.ConvertScriptableObjectToJson(map));

            Assert.Equal(map.StartCellPosition, read.StartCellPosition);
            Assert.Equal(map.CellOffsetRemainder, read.CellOffsetRemainder);
            Assert.Equal(10, read.CellInterval);
            Assert.Equal(new[] { Vector3.zero, new Vector3(10, 0, 0) }, read.CoverCells.ConvertAll(c => c.CellPosition));
            Assert.Empty(read.CoverCells[1].CoverPoints);
            CoverPointData got = Assert.Single(read.CoverCells[0].CoverPoints);
            // Comparing the JSON of both points covers every serialized field at once, including
            // the start and end directions.
            Assert.Equal(JsonUtility.ToJson(point), JsonUtility.ToJson(got));
        }

        [Fact]
        public void CoverMapJsonOfAnotherVersionGivesNull()
        {
            Level.New("CoverJsonVersion");
            // The cover wrapper names its nested field Data, and version 0 is refused the same
            // way.
            Assert.Null(CoverUtilities.ConvertCoverMapJsonToScriptableObject("{\"Version\":0,\"Data\":\"{}\"}"));
            Assert.Contains("[Error] Could not deserialize cover data version: 0", StandIn.Logs);
        }
    }
}

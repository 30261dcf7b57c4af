/*
 * Converts navigation graphs between runtime Node objects, index-based NodeData lists and
 * versioned JSON. Links are object references at runtime but list indices in NodeData and JSON, so
 * the node order must be kept through every conversion. JSON saving wraps the serialized node list
 * as a string beside a version number, and loading picks a reader by that number.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Navigation
{
	public class NavigationUtilities
	{
		/// <summary>
		/// Stored in each saved file, while the reader checks the literal version number.
		/// </summary>
		public static int CustomMapsDataVersion = 1;
		
		/// <summary>
		/// Converts nodes into serializable node data
		/// </summary>
		/// <param name="nodes"></param>
		/// <returns></returns>
		public static List<NodeData> ConvertNodesToData(List<Node> nodes)
		{
			List<NodeData> nodeData = new List<NodeData>();

			for (int i = 0, c = nodes.Count; i < c; i++)
			{
				Node node = nodes[i];
				List<int> connectedNodes = new List<int>();
				for (int j = 0, cNodes = node.ConnectedNodes.Count; j < cNodes; j++)
				{
					// IndexOf searches the whole list for each link and gives -1 for a neighbour
					// not in nodes; a node linked to the second and third entries stores [1, 2].
					connectedNodes.Add(nodes.IndexOf(node.ConnectedNodes[j]));
				}

				nodeData.Add(new NodeData()
				{
					Position = node.Position,
					ConnectedNodes = new List<int>(connectedNodes),
					NodeType = node.NodeType
				});
			}

			return nodeData;
		}

		public static List<Node> ConvertNodeDataToNode(List<NodeData> data)
		{
			List<Node> nodes = new List<Node>();

			for (int i = 0, c = data.Count; i < c; i++)
			{
				nodes.Add(new Node()
				{
					Position = data[i].Position,
					NodeType = data[i].NodeType
				});
			}

			// Links are resolved in a second pass because a node may point to one later in the
			// list that the first pass had not yet created.
			for (int i = 0, c = nodes.Count; i < c; i++)
			{
				Node node = nodes[i];

				for (int j = 0, cNodes = data[i].ConnectedNodes.Count; j < cNodes; j++)
				{
					// -1 marks a linked node that was missing from the saved list; it is skipped.
					if (data[i].ConnectedNodes[j] != -1)
					{
						node.ConnectedNodes.Add(nodes[data[i].ConnectedNodes[j]]);
					}
				}
			}

			return nodes;
		}

		public static string ConvertScriptableObjectToJson(NavigationMapData mapData)
		{
			List<NavigationNodeJsonDataV1> nodes = new List<NavigationNodeJsonDataV1>();

			for (int i = 0, c = mapData.Nodes.Count; i < c; i++)
			{
				NodeData node = mapData.Nodes[i];

				nodes.Add(new NavigationNodeJsonDataV1()
				{
					PosX = node.Position.x,
					PosY = node.Position.y,
					PosZ = node.Position.z,
					ConnectedNodes = new List<int>(node.ConnectedNodes),
					NodeType = (int)node.NodeType
				});
			}

			NavigationNodeListJsonV1 list = new NavigationNodeListJsonV1() { Nodes = nodes };

			return JsonUtility.ToJson(new NavigationMapJsonData()
			{
				Version = CustomMapsDataVersion,
				NavigationNodesJson = JsonUtility.ToJson(list)
			});
		}
		
		/// <summary>
		/// Read json of nodes and return generated custom map scriptable object
		/// </summary>
		/// <param name="dataString"></param>
		/// <returns></returns>
		public static NavigationMapData ConvertJsonToMapData(string dataString)
		{
			NavigationMapData nodes = null;

			// get map version
			NavigationMapJsonData data = JsonUtility.FromJson<NavigationMapJsonData>(dataString);

			// convert version into map data
			if (data.Version == 1)
			{
				nodes = ConvertDataV1ToMapData(data.NavigationNodesJson);
			}
			else
			{
				// Unknown versions are logged and null is returned.
				Debug.LogError("Could not deserialize data version: " + data.Version);
			}

			return nodes;
		}

		private static NavigationMapData ConvertDataV1ToMapData(string dataString)
		{
			NavigationMapData data = ScriptableObject.CreateInstance<NavigationMapData>();
			NavigationNodeListJsonV1 serializable = JsonUtility.FromJson<NavigationNodeListJsonV1>(dataString);

			for (int n = 0, c = serializable.Nodes.Count; n < c; n++)
			{
				NavigationNodeJsonDataV1 node = serializable.Nodes[n];

				// Connected indices are copied as they are, so they stay valid only while the node
				// order matches the saved order.
				data.Nodes.Add(new NodeData()
				{
					Position = new Vector3(node.PosX, node.PosY, node.PosZ),
					ConnectedNodes = new List<int>(node.ConnectedNodes),
					NodeType = (NodeTypes)node.NodeType
				});
			}

			return data;
		}
	}
}

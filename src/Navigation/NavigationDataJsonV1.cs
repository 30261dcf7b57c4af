/*
 * Serializable version-1 JSON layout for navigation maps: a versioned wrapper holding the node
 * list as a string, with each node's position split into floats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Navigation
{
	[System.Serializable]
	public class NavigationMapJsonData
	{
		public int Version;
		public string NavigationNodesJson;
	}

	[System.Serializable]
	public class NavigationNodeListJsonV1
	{
		public List<NavigationNodeJsonDataV1> Nodes = new List<NavigationNodeJsonDataV1>();
	}

	[System.Serializable]
	public class NavigationNodeJsonDataV1
	{
		// position info
		public float PosX;
		public float PosY;
		public float PosZ;
		
		// node meta data
		public int NodeType;
		/// <summary>
		/// Indices into the Nodes list.
		/// </summary>
		public List<int> ConnectedNodes = new List<int>();
	}
}

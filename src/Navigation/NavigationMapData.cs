/*
 * Describes a navigation graph of positioned, typed nodes, stored in the asset as serializable
 * NodeData, while Node holds the same data with links as object references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Navigation
{
    public class NavigationMapData : ScriptableObject
    {
        public List<NodeData> Nodes = new List<NodeData>();
    }

    public class Node
    {
        public Vector3 Position;
        public NodeTypes NodeType;
        public List<Node> ConnectedNodes = new List<Node>();
    }

    [Serializable]
    public class NodeData
    {
        public Vector3 Position;
        public NodeTypes NodeType;
        public List<int> ConnectedNodes = new List<int>();
    }
}

/*
 * Holds the scene's navigation graph at runtime and answers queries on it. Start rebuilds the
 * linked Node list from the serialized Data and groups it by type in NodesByType; the editor also
 * fills Nodes directly while editing. GetPath takes the nearest node to each end, expands outward
 * by score from the start until it finds a node touching the end, then walks back from the end
 * through the visited nodes with the fewest steps. Distance queries compare squared values against
 * squared radii, and visibility checks are linecasts raised by connectionHeight.
 */
using System.Collections.Generic;
using System.Linq;
using Onward.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Onward.AI.Navigation{
	public class NavigationManager : MonoBehaviour{

		/// <summary>
		/// Set in Awake, so it refers to the last NavigationManager to wake.
		/// </summary>
		public static NavigationManager instance;

		public NavigationMapData Data;
		public List<Node> Nodes;
		/// <summary>
		/// Filled only in Start, with one list for each NodeTypes value below Count. The OfType
		/// queries read it, so they need Start to have run.
		/// </summary>
		public Dictionary<NodeTypes, List<Node>> NodesByType;

		private float connectionHeight = 1.25f;

		void Awake(){
			instance = this;
		}

		void Start(){
			if(Data == null){
				Debug.LogError("Navigation Manager is missing navigation data. " + SceneManager.GetActiveScene().name);
				return;
			}
			Nodes = NavigationUtilities.ConvertNodeDataToNode(Data.Nodes);
			NodesByType = new Dictionary<NodeTypes, List<Node>>();
			for(int i = 0, n = (int)NodeTypes.Count; i < n; i++){
				NodesByType.Add((NodeTypes)i, new List<Node>());
			}
			for(int i = 0, n = Nodes.Count; i < n; i++){
				Node node = Nodes[i];
				NodesByType[node.NodeType].Add(node);
			}
		}

		/// <summary>
		/// Returns false when Data is missing, when either end has no nearest node, when both ends
		/// share the same nearest node, or when the search or walk-back fails. On success the path
		/// runs from the start node to the end node, plus a Path node at endPosition when
		/// includeExactEnd is set.
		/// </summary>
		public bool GetPath(Vector3 startPosition, Vector3 endPosition, out List<Node> path, Vector3? avoidLocation = null, bool includeExactEnd = false){
			path = new List<Node>();

			if(Data == null){
				Debug.LogError("Navigation Manager is missing navigation data. " + SceneManager.GetActiveScene().name);
				return false;
			}

			Node startingNode = GetClosestNode(startPosition);
			Node endingNode = GetClosestNode(endPosition);

			if(startingNode == null || endingNode == null  || startingNode == endingNode){
				return false;
			}

			Debug.DrawLine(startingNode.Position, endingNode.Position, Color.green, 10);

			#region AI Start

			// checkedNodes records the values of each reached node. nodesToCheck groups the
			// frontier by score, because SortedList keys must be unique and several nodes can
			// share a score; Keys[0] is then always the lowest score.
			Dictionary<Node, NodePathValues> checkedNodes = new Dictionary<Node, NodePathValues>();
			SortedList<float, List<Node>> nodesToCheck = new SortedList<float, List<Node>>();
			checkedNodes.Add(startingNode, new NodePathValues(Vector3.Distance(startingNode.Position, endingNode.Position), 0, true));
			nodesToCheck.Add(checkedNodes[startingNode].Score, new List<Node>(){startingNode});

			bool foundEnd = false; // has found the ending node

			while(foundEnd == false && nodesToCheck.Count > 0){
				// Dequeue node with the lowest score to check.

				float lowestValue = nodesToCheck.Keys[0];
				Node checkingNode = nodesToCheck[lowestValue][0];

				nodesToCheck[lowestValue].Remove(checkingNode);
				if(nodesToCheck[lowestValue].Count <= 0){
					nodesToCheck.Remove(lowestValue);
				}

				// Check if this node has the ending node. If it does then we found a way!
				if(checkingNode.ConnectedNodes.Contains(endingNode)){
					// The search stops on a neighbour of the end rather than on the end itself, so
					// the end node is never expanded.
					foundEnd = true;
					break;
				}

				int steps = checkedNodes[checkingNode].StepsFromStart + 1;

				// Add connected nodes to checked nodes with generated values.
				for(int i = 0, n = checkingNode.ConnectedNodes.Count; i < n; i++){
					Node currentNode = checkingNode.ConnectedNodes[i];
					if(checkedNodes.ContainsKey(currentNode) == false){ // if this node isn't in our checkedNodes list.
						// Each node is valued once, when first reached, and never updated. The
						// third value is true when no avoidLocation is given, or when the linecast
						// from avoidLocation to the node hits something on the visibility layer.
						checkedNodes.Add(currentNode, new NodePathValues(Vector3.Distance(currentNode.Position, endingNode.Position), steps, !avoidLocation.HasValue || HasLineOfSight(avoidLocation.Value, currentNode)));
						float checkScore = checkedNodes[currentNode].Score;
						if(nodesToCheck.ContainsKey(checkScore) == false){ // if the score is NOT in our nodesToCheck
							nodesToCheck.Add(checkScore, new List<Node>(){currentNode});
						} else if(nodesToCheck[checkScore].Contains(currentNode) == false){ // if the score is BUT the node is missing from our nodesToCheck list.
							nodesToCheck[checkScore].Add(currentNode);
						}
					}
				}
			}

			path.Add(endingNode);

			bool foundStart = false;
			// Each step of the walk back takes the visited neighbour of the current node with the
			// fewest steps from the start, until the start node is a neighbour. Example: if the
			// end has visited neighbours at steps 3 and 2, the one at 2 comes next.
			while(foundStart == false){
				var lastCheckedNodes = path[path.Count-1].ConnectedNodes;
				Node closestNode = null;
				float minStepsFromStart = float.PositiveInfinity;

				if(lastCheckedNodes.Contains(startingNode)){
					foundStart = true;
					path.Add(startingNode);
					break;
				}

				for(int i = 0; i < lastCheckedNodes.Count; i++){
					if(checkedNodes.ContainsKey(lastCheckedNodes[i])){
						if(minStepsFromStart > checkedNodes[lastCheckedNodes[i]].StepsFromStart){
							closestNode = lastCheckedNodes[i];
							minStepsFromStart = checkedNodes[lastCheckedNodes[i]].StepsFromStart;
						}
					}
				}

				if(closestNode == null){
					return false;
				}

				if(path.Contains(closestNode) == false){
					path.Add(closestNode);
				}
			}

			#endregion AI End

			// The path was built end first, so reversing it makes it run from start to end.
			if(foundEnd && foundStart){
				path.Reverse();
				if(includeExactEnd){
					path.Add(new Node(){Position = endPosition, NodeType = NodeTypes.Path});
				}

				return true;
			}
			return false;
		}
		public Node GetClosestNode(Vector3 position){
			//first make sure theres at least one connected
			Node node = GetClosestNode(position, true);
			if(node == null){
				return GetClosestNode(position, false);
			}
			return node;
		}
		public Node GetClosestNode(Vector3 position, bool withLineOfSight = false){
			float distance;
			return GetClosestNode(position, out distance, withLineOfSight);
		}
		public Node GetClosestNode(Vector3 position, out float distance, bool withLineOfSight = false){
			distance = float.PositiveInfinity;

			Node closestNode = null;
			float tempDistance;
			for(int i = 0, n = Nodes.Count; i < n; i++){
				var node = Nodes[i];

				// HasLineOfSight returns true when the linecast hits a collider, so this skips
				// blocked nodes.
				if(withLineOfSight && HasLineOfSight(position, node)){ continue; }

				tempDistance = position.QuickDistance(node.Position);
				if(tempDistance < distance){
					distance = tempDistance;
					closestNode = node;
				}
			}
			// Squared distances are compared in the loop and rooted once here. With no nodes,
			// distance stays infinity and null is returned.
			distance = Mathf.Sqrt(distance);

			return closestNode;
		}
		public Node GetClosestNodeOfType(NodeTypes nodeType, Vector3 position){
			List<Node> nodesOfType;
			// Unlike GetClosestNode, this ignores obstacles and gives no distance.
			if(NodesByType.TryGetValue(nodeType, out nodesOfType) == false || nodesOfType.Count == 0){
				return null;
			}
			float distance = float.PositiveInfinity;

			Node closestNode = null;
			float tempDistance;
			for(int i = 0, n = nodesOfType.Count; i < n; i++){
				var node = nodesOfType[i];

				tempDistance = position.QuickDistance(node.Position);
				if(tempDistance < distance){
					distance = tempDistance;
					closestNode = node;
				}
			}
			return closestNode;
		}
		public List<Node> GetNodesWithinRadius(Vector3 position, float radius){
			radius *= radius;
			List<Node> nodes = new List<Node>();
			for(int i = 0, n = Nodes.Count; i < n; i++){
				if(position.QuickDistance(Nodes[i].Position) <= radius){
					nodes.Add(Nodes[i]);
				}
			}
			return nodes;
		}
		public List<Node> GetNodesWithinRadiusOfAType(NodeTypes nodeType, Vector3 position, float radius, Node nodeToExclude = null){
			List<Node> nodesOfType; 
			// Returns null rather than an empty list when the type has no nodes; an empty list
			// means nodes of the type exist but none are in range.
			if(NodesByType.TryGetValue(nodeType, out nodesOfType) == false || nodesOfType.Count == 0){
				return null;
			}
			radius *= radius;

			List<Node> nodes = new List<Node>();
			for(int i = 0, n = nodesOfType.Count; i < n; i++){
				if(nodesOfType[i] != nodeToExclude && position.QuickDistance(nodesOfType[i].Position) <= radius){
					nodes.Add(nodesOfType[i]);
				}
			}
			return nodes;
		}
		public bool HasLineOfSight(Vector3 startPosition, Node targetNode){
			// Both ends are raised by connectionHeight, and only colliders on the visibility layer
			// count. The result is the Linecast hit, so true means the line is blocked.
			return Physics.Linecast(startPosition + Vector3.up * connectionHeight, targetNode.Position + Vector3.up * connectionHeight, GlobalAIValues.Instance.VisibilityCheckLayer);
		}
	}
}

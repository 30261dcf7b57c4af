#if UNITY_EDITOR
using UnityEngine;
using UnityEditor.SceneManagement;
using UnityEditor;
using System.Collections.Generic;

namespace Onward.AI.Navigation{

	/// <summary>
	/// Custom inspector for NavigationManager. While it is active, nodes are edited as linked Node
	/// objects and stored in the map asset as NodeData.
	/// </summary>
	[CustomEditor(typeof(NavigationManager))]
	public class NavigationEditor : Editor{

		/// <summary>
		/// The asset path is this prefix plus the map name plus ".asset". For example, scene
		/// "Level1" maps to Assets/Data/Navigation/nav_map_Level1.asset.
		/// </summary>
		private string NavMapAssetPath = @"Assets/Data/Navigation/nav_map_";
		private string NavManagerName = "NavigationManager";

		private float nodeSize = 0.5f;

		private Color pathColor = new Color(0.69f, 1, 1);
		private Color coverSpaceColor = new Color(0f, 1f, 0f, 1f);
		private Color openSpaceColor = new Color(1f, 0.02f, 0f);
		private Color intersectionColor = new Color(1f,0.94f,0.05f);
		private Color chokePointColor = new Color(1f,0.45f,0f);
		private Color overWatchColor = new Color(0f,0.56f,1f);
		private Color doorwayColor = new Color(0.58f,0f,1f);

		/// <summary>
		/// A click that lands within this distance of an existing node places nothing.
		/// </summary>
		[SerializeField] private float minPlacementDistance = 3f;
		/// <summary>
		/// When two links leave a node less than this many degrees apart, only the shorter one is
		/// kept.
		/// </summary>
		[SerializeField] private float connectionAngle = 20f;
		[SerializeField] private float lineSize = 10;
		/// <summary>
		/// Connection linecasts run this far above both nodes, so the ground they stand on does not
		/// block the link.
		/// </summary>
		[SerializeField] private float connectionHeight = 1.25f;
		[SerializeField] private float maxConnectionDistance = 25f;
		[SerializeField] private float removeRadius = 2f;
		[SerializeField] private bool autoSave = false;

		private string newNavMapName = "enter name";

		private NavigationManager navigationManager;
		private NavigationEditorMode currentMode;
		private NodeTypes currentNodeType;
		private Node selectedNode;
		private bool toggleConnectionOn = false;


		#region Unity Code
		private void Awake(){
			// The single | makes both calls run. FindNavigationData needs the manager that
			// FindNavigationManager sets. The scene is saved when either call created something.
			bool created = FindNavigationManager() | FindNavigationData();
			// The editable graph is always rebuilt from the stored data, so unsaved Node edits are
			// dropped here. It is built before the save, which writes it back into Data.
			navigationManager.Nodes = new List<Node>(NavigationUtilities.ConvertNodeDataToNode(navigationManager.Data.Nodes));
			if(created){
				Save(true);
			}
		}
		private void OnEnable(){
			navigationManager.Nodes = new List<Node>(NavigationUtilities.ConvertNodeDataToNode(navigationManager.Data.Nodes));
		}
		/// <summary>
		/// Besides Save, this is the only place the live graph is written back into Data, when the
		/// Data field has not been cleared.
		/// </summary>
		private void OnDisable(){
			if(navigationManager.Data == null){
				return;
			}
			// convert nodes back to node data so we can save it.
			navigationManager.Data.Nodes = new List<NodeData>(NavigationUtilities.ConvertNodesToData(navigationManager.Nodes));
		}
		public override void OnInspectorGUI(){
			GUILayout.Space(10);
			GUILayout.Label("Navigation Editor");
			GUILayout.Space(10);
			GUILayout.Label("Current Loaded Map Data: " + (navigationManager?.Data?.name));
			if(navigationManager == null){
				GUILayout.Label("Failed to find navigation manager.");
				if(GUILayout.Button("Fix")){
					FindNavigationManager();
				}
				return;
			}
			if(navigationManager.Data == null){
				GUILayout.Label("You need to load or create navigation Data.");
				DrawLoadMode();
				return;
			}

			GUILayout.Space(20);
			if(GUILayout.Button("Save Nav Map")){
				Save();
			}

			if(GUILayout.Button("Save Scene And Nav Map")){
				Save(true);
			}

			GUILayout.Space(30);
			GUILayout.Label("Current mode: " + currentMode.ToString(),GUILayout.ExpandWidth(true));
			GUILayout.Space(10);

			GUILayout.BeginHorizontal();

			// Starts at 1, so mode value 0 gets no button. Count is only an upper bound and never
			// becomes a mode.
			for(int i = 1, n = (int)NavigationEditorMode.Count; i < n; i++){
				NavigationEditorMode mode = (NavigationEditorMode)i;
				if(currentMode == mode){
					GUILayout.Label("- " + mode.ToString() + " -");
				}else if(GUILayout.Button(mode.ToString())){
					currentMode = mode;
				}
			}

			GUILayout.EndHorizontal();
			GUILayout.Space(20);

			switch(currentMode){
				case NavigationEditorMode.Edit:
					DrawEditMode();
					break;
				case NavigationEditorMode.Add:
					DrawAddMode();
					break;
				case NavigationEditorMode.Remove:
					DrawRemoveMode();
					break;
				case NavigationEditorMode.Connections:
					DrawConnections();
					break;
				case NavigationEditorMode.LoadAndCreate:
					DrawLoadMode();
					break;
				case NavigationEditorMode.Settings:
					DrawSettings();
					break;
			}
		}
		private void OnSceneGUI(){
			if(navigationManager != null && navigationManager.Data != null){
				DrawAllNodes(navigationManager.Nodes);
			}

			// The passive default control keeps scene clicks from selecting other objects while
			// this inspector is open.
			HandleUtility.AddDefaultControl(GUIUtility.GetControlID(FocusType.Passive));
			switch(currentMode){
				case NavigationEditorMode.Edit:
					UpdateEditMode();
					break;
				case NavigationEditorMode.Add:
					UpdateAddMode();
					break;
				case NavigationEditorMode.Remove:
					UpdateRemoveMode();
					break;
				case NavigationEditorMode.Connections:
					UpdateConnections();
					break;
			}
		}
		#endregion Unity Code

		#region Setup
		/// <summary>
		/// Returns true only when no manager existed and a new one was created.
		/// </summary>
		bool FindNavigationManager(){
			navigationManager = FindObjectOfType<NavigationManager>();
			if(navigationManager == null){
				navigationManager = new GameObject(NavManagerName).AddComponent<NavigationManager>();
				return true;
			}
			return false;
		}
		bool FindNavigationData(){
			if(navigationManager.Data == null){
				navigationManager.Data = LoadOrCreateAsset();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Nodes are converted before the asset is marked dirty, so SaveAssets writes the current
		/// graph.
		/// </summary>
		void Save(bool saveAll = false){
			navigationManager.Data.Nodes = new List<NodeData>(NavigationUtilities.ConvertNodesToData(navigationManager.Nodes));
			EditorUtility.SetDirty(navigationManager.Data);
			AssetDatabase.SaveAssets();
			EditorUtility.SetDirty(navigationManager);
			EditorUtility.SetDirty(navigationManager.gameObject);

			if(saveAll){
				EditorSceneManager.MarkSceneDirty(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
				EditorSceneManager.SaveScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
			}

			if(saveAll){
				EditorUtility.DisplayDialog("Saved", "The scene and AI navigation map has been saved.", "Nice!");
				return;
			}
			EditorUtility.DisplayDialog("Saved", "The AI navigation map has been saved.", "Awesome!");
		}
		NavigationMapData LoadOrCreateAsset(){
			NavigationMapData mapData = LoadAsset(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

			if(mapData != null){
				return mapData;
			}

			mapData = CreateAsset(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

			return mapData;
		}
		NavigationMapData LoadAsset(string mapName){
			return (NavigationMapData)AssetDatabase.LoadAssetAtPath(NavMapAssetPath + mapName + ".asset", typeof(NavigationMapData));
		}
		NavigationMapData CreateAsset(string mapName){
			NavigationMapData mapData = (NavigationMapData)NavigationMapData.CreateInstance(typeof(NavigationMapData));
			AssetDatabase.CreateAsset(mapData, NavMapAssetPath + mapName + ".asset");
			AssetDatabase.SaveAssets();
			return mapData;
		}
		#endregion Setup

		#region General Draw and Update
		/// <summary>
		/// Casts against scene colliders. A click on empty space returns false and callers then do
		/// nothing.
		/// </summary>
		bool GetPosition(Vector3 mousePosition, out Vector3 worldPos){
			worldPos = Vector3.zero;
			RaycastHit hit;
			if(Physics.Raycast(HandleUtility.GUIPointToWorldRay(mousePosition), out hit)){
				worldPos = hit.point;
				return true;
			}
			return false;
		}

		void DrawAllNodes(List<Node> nodes){
			for(int i = 0, n = nodes.Count; i < n; i++){
				DrawNode(nodes[i]);
			}
		}
		void DrawNode(Node node){
			switch(node.NodeType){
				case NodeTypes.Path:
					Handles.color = pathColor;
					Handles.Label(node.Position, "Path");
					break;
				case NodeTypes.Cover:
					Handles.color = coverSpaceColor;
					Handles.Label(node.Position, "Cover");
					break;
				case NodeTypes.Open:
					Handles.color = openSpaceColor;
					Handles.Label(node.Position, "Open");
					break;
				case NodeTypes.Intersection:
					Handles.color = intersectionColor;
					Handles.Label(node.Position, "Intersection");
					break;
				case NodeTypes.ChokePoint:
					Handles.color = chokePointColor;
					Handles.Label(node.Position, "ChokePoint");
					break;
				case NodeTypes.OverWatch:
					Handles.color = overWatchColor;
					Handles.Label(node.Position, "Over Watch");
					break;
				case NodeTypes.Doorway:
					Handles.color = doorwayColor;
					Handles.Label(node.Position, "Doorway");
					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
			// With EventType.Repaint this only draws the sphere; it takes no input.
			Handles.SphereHandleCap(1, node.Position, Quaternion.identity, nodeSize, EventType.Repaint);

			// Links of nodes other than the selected one are drawn at 0.2 of their alpha.
			if(currentMode == NavigationEditorMode.Connections && selectedNode != null && node != selectedNode){
				Handles.color *= new Color(1,1,1,0.2f);
			}

			for(int i = 0, n = node.ConnectedNodes.Count; i < n; i++){
				// Lines are lifted 0.15 so they are not hidden in the ground. Links are stored on
				// both nodes, so each line is drawn twice.
				Handles.DrawDottedLine(node.Position + Vector3.up * 0.15f, node.ConnectedNodes[i].Position + Vector3.up * 0.15f, lineSize);
			}
		}
		#endregion General Draw and Update

		#region Edit Mode
		void DrawEditMode(){
			GUILayout.Space(10);
			if(GUILayout.Button("Delete all points")){
				if(EditorUtility.DisplayDialog("Delete All Nodes", "Are you sure you want to delete all of the nodes?", "Yes", "No")){
					navigationManager.Nodes.Clear();

					Debug.Log("All nodes deleted!");
				} else{
					Debug.Log("Nothing deleted!");
				}
			}

			if(GUILayout.Button("Rebuild Connections")){
				RebuildConnections();
				Debug.Log("Done rebuilding!");
			}
		}
		void UpdateEditMode(){

		}
		#endregion Edit Mode

		#region Add Mode
		void DrawAddMode(){
			GUILayout.Space(10);

			GUILayout.Label("Click to place a node");

			GUILayout.Space(15);
			GUILayout.Label("Select node Type ");
			GUILayout.Label("Selected: " + currentNodeType.ToString());
			GUILayout.Space(10);

			foreach(NodeTypes nodeType in System.Enum.GetValues(typeof(NodeTypes))){
				if(nodeType == NodeTypes.Count){ continue; }
				if(nodeType == currentNodeType){
					GUILayout.Label("- " + nodeType.ToString() + " -");
				} else if(GUILayout.Button(nodeType.ToString())){
					currentNodeType = nodeType;
				}
			}

		}
		void UpdateAddMode(){
			Event currentEvent = Event.current;

			if(currentEvent.type == EventType.MouseDown && currentEvent.button == 0){
				Vector3 worldPos;
				if(GetPosition(currentEvent.mousePosition, out worldPos)){
					PlaceNavigationNode(worldPos);
				}
				// The click is consumed even when the ray misses, so it never reaches scene
				// selection.
				Event.current.Use();
			}
		}
		#endregion Add Mode

		#region Remove Mode
		void DrawRemoveMode(){
			GUILayout.Label("Click to remove a node.");
		}
		void UpdateRemoveMode(){
			Event currentEvent = Event.current;

			if(currentEvent.type == EventType.MouseDown && currentEvent.button == 0){
				Vector3 worldPos;
				if(GetPosition(currentEvent.mousePosition, out worldPos)){
					RemoveNearbyNode(worldPos);
				}
				Event.current.Use();
			}
		}
		#endregion Remove Mode

		#region Connections Mode
		void DrawConnections(){
		}
		void UpdateConnections(){
			Event currentEvent = Event.current;
			switch(currentEvent.type){
				case EventType.MouseDown:
					if(currentEvent.button == 0){
						Vector3 worldPos;
						if(GetPosition(currentEvent.mousePosition, out worldPos)){
							float distance;
							// Takes the closest node with no distance limit. A click anywhere
							// picks some node as long as any exist.
							Node tempNode = navigationManager.GetClosestNode(worldPos, out distance, false);
							// While Space is held and a node is selected, clicking toggles a link
							// between the clicked node and the selected one. Otherwise a click
							// selects a node, or deselects it if already selected.
							if(toggleConnectionOn && selectedNode != null){
								if(selectedNode.ConnectedNodes.Contains(tempNode)){
									DisconnectNodes(tempNode, selectedNode);
								} else{
									ConnectNodes(tempNode, selectedNode);
								}
							} else{
								if(tempNode == selectedNode){
									selectedNode = null;
								} else{
									selectedNode = tempNode;
								}
							}
						}
						Event.current.Use();
					}
					break;
				case EventType.KeyDown:
					if(currentEvent.keyCode == KeyCode.Space){
						toggleConnectionOn = true;
					}
					break;
				case EventType.KeyUp:
					if(currentEvent.keyCode == KeyCode.Space){
						toggleConnectionOn = false;
					}
					break;
			}

			if(selectedNode == null){
				return;
			}
			Handles.color = Color.green;
			Handles.DrawWireCube(selectedNode.Position, Vector3.one);
		}
		#endregion Connections Mode

		#region Load and Create Mode
		void DrawLoadMode(){
			GUILayout.Space(10);
			GUILayout.Label("Load a navigation map: ");
			// The final false restricts the field to assets, not scene objects.
			NavigationMapData mapData = (NavigationMapData)EditorGUILayout.ObjectField("Data",navigationManager.Data, typeof(NavigationMapData), false);
			if(mapData != navigationManager.Data){
				if(navigationManager.Data != null){
					if(EditorUtility.DisplayDialog("Load Data", "Do you want to save your changes to:" + navigationManager.Data.name + "?", "Yes", "No")){
						Save();
					}
				}
				navigationManager.Data = mapData;
				if(mapData != null){
					navigationManager.Nodes = new List<Node>(NavigationUtilities.ConvertNodeDataToNode(navigationManager.Data.Nodes));
				}
			}

			GUILayout.Space(25);

			GUILayout.Label("Create a new navigation map: ");
			newNavMapName = EditorGUILayout.TextField("Map name:     nav_map_", newNavMapName);
				if(GUILayout.Button("Create")){
					// An existing asset with this name is never overwritten.
					if(LoadAsset(newNavMapName) != null){
						EditorUtility.DisplayDialog("Failed!", "A nav map with the name (nav_map_" + newNavMapName + ") already exists.", "Okey Dokey");
						return;
					}
					navigationManager.Data = CreateAsset(newNavMapName);
					navigationManager.Nodes = new List<Node>(NavigationUtilities.ConvertNodeDataToNode(navigationManager.Data.Nodes));
					EditorUtility.DisplayDialog("Success!", "A new Nav Map Asset with the name (nav_map_" + newNavMapName + ") has been created and loaded into this map.", "Awesome Opossum!");
					Save(true);
				}
			GUILayout.Space(25);
		}
		#endregion Load and Create Mode

		#region Setting Mode
		void DrawSettings(){
			GUILayout.Label("Node Placement");
			GUILayout.Space(10);
			minPlacementDistance = EditorGUILayout.FloatField("Minimum Placement Distance", minPlacementDistance);
			maxConnectionDistance = EditorGUILayout.FloatField("Maximum Connection Distance", maxConnectionDistance);
			connectionAngle = EditorGUILayout.FloatField("Angle For Connection", connectionAngle);
			connectionHeight = EditorGUILayout.FloatField("Height Of Connection Check", connectionHeight);
			removeRadius = EditorGUILayout.FloatField("Remove Radius", removeRadius);

			GUILayout.Label("Data");
			GUILayout.Space(10);
			autoSave = EditorGUILayout.Toggle("Auto Save: " + (autoSave? "ON":"OFF"),autoSave);

			GUILayout.Label("Visuals");
			lineSize = EditorGUILayout.FloatField("Line Size", lineSize);
		}
		#endregion Setting Mode

		#region Place, Remove, Check
		void PlaceNavigationNode(Vector3 position){
			float distance;
			// distance is the real distance, not squared, so it compares directly with
			// minPlacementDistance.
			if(navigationManager.GetClosestNode(position, out distance, false) != null && distance <= minPlacementDistance){ return; }
			Node tempNode = new Node(){Position = position, NodeType = currentNodeType};
			ConnectToNearbyNodes(tempNode);

			navigationManager.Nodes.Add(tempNode);
			if(autoSave){
				Save(false);
			}
		}
		void ConnectToNearbyNodes(Node node){
			// Can include the node itself when it is already in the list, as during rebuild or
			// reconnect; that entry is skipped below.
			List<Node> nearbyNodes = navigationManager.GetNodesWithinRadius(node.Position, maxConnectionDistance);

			for(int i = 0, n = nearbyNodes.Count; i < n; i++){
				if(node == nearbyNodes[i]){ continue; }
				AttemptConnection(nearbyNodes[i], node);
			}
		}
		void AttemptConnection(Node oldNode, Node newNode) {

			// Any collider between the two raised points prevents the link.
			if(Physics.Linecast(oldNode.Position + Vector3.up * connectionHeight, newNode.Position + Vector3.up * connectionHeight)) {
				return;
			}

			Vector3 newDir = newNode.Position - oldNode.Position;

			// Iterates backwards because DisconnectNodes removes entries from this same list.
			for(int i = oldNode.ConnectedNodes.Count-1; i >= 0; i--){
				Node tempNode = oldNode.ConnectedNodes[i];
				Vector3 tempDir = tempNode.Position - oldNode.Position;
				if(Vector3.Angle(newDir, tempDir) < connectionAngle){
					// Example: an existing link 10 away and a new node 6 away within the angle
					// means the 10 link is dropped. If the existing link were 5 away, the new link
					// is refused.
					if(Vector3.Distance(oldNode.Position, tempNode.Position) > Vector3.Distance(oldNode.Position, newNode.Position)){
						DisconnectNodes(oldNode, tempNode);
					}else{
						return;
					}
				}
			}


			ConnectNodes(oldNode, newNode);
		}
		void ConnectNodes(Node node1, Node node2){
			// A node is never linked to itself. The Contains checks keep links free of duplicates
			// and always two-way.
			if(node1 == node2){ return; }

			if(node1.ConnectedNodes.Contains(node2) == false){
				node1.ConnectedNodes.Add(node2);
			}

			if(node2.ConnectedNodes.Contains(node1) == false){
				node2.ConnectedNodes.Add(node1);
			}
		}
		/// <summary>
		/// Returns a copy of the former neighbours so the caller can reconnect them after removal.
		/// </summary>
		List<Node> DisconnectAllNode(Node node){
			List<Node> connectedNodes = new List<Node>(node.ConnectedNodes);
			for(int i = node.ConnectedNodes.Count-1; i >= 0; i--){
				DisconnectNodes(node, node.ConnectedNodes[i]);
			}

			node.ConnectedNodes.Clear();

			return connectedNodes;
		} 
		void DisconnectNodes(Node node1, Node node2){
			node1.ConnectedNodes.Remove(node2);
			node2.ConnectedNodes.Remove(node1);
		}
		void RemoveNearbyNode(Vector3 position){
			float distance;
			Node closestNode = navigationManager.GetClosestNode(position, out distance, false);
			if(closestNode != null && distance <= removeRadius){
				// Remove all connections from node.
				List<Node> connectedNodes = DisconnectAllNode(closestNode);
				// then remove it from our list.
				navigationManager.Nodes.Remove(closestNode);
				// Then clean up the connections
				for(int i = 0, n = connectedNodes.Count; i < n; i++){
					// Former neighbours link again to nearby nodes, bridging the gap left by the
					// removed node.
					ConnectToNearbyNodes(connectedNodes[i]);
				}
				if(autoSave){
					Save(false);
				}
			}
		}
		/// <summary>
		/// Every node is cleared before any is reconnected, so new links are not pruned against
		/// stale ones.
		/// </summary>
		void RebuildConnections(){
			for(int i = 0, n = navigationManager.Nodes.Count; i < n; i++){
				DisconnectAllNode(navigationManager.Nodes[i]);
			}
			for (int i = 0, n = navigationManager.Nodes.Count; i < n; i++){
				ConnectToNearbyNodes(navigationManager.Nodes[i]);
			}
		}
		#endregion Place, Remove, Check
	}
}
#endif

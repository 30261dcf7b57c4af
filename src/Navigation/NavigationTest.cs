/*
 * On each left click, casts a ray from the main camera, asks NavigationManager for a path from
 * this object to the hit point, then walks along it at a fixed speed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Navigation
{
	public class NavigationTest : MonoBehaviour
	{
		float speed = 5f;

		List<Node> path;
		int currentPathIndex;

		// Update is called once per frame
		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				RaycastHit hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				Debug.DrawRay(ray.origin, ray.direction * 10000f, Color.red, 10f);
				if (Physics.Raycast(ray, out hit, 1000f))
				{
					if (NavigationManager.instance.GetPath(transform.position, hit.point, out path))
					{
						Debug.Log("Path!");
						currentPathIndex = 0;
					}
					else
					{
						Debug.Log("Path Failed...");
						path.Clear();
					}
				}
				else
				{
					Debug.Log("no hit.");
				}
			}

			if (path != null && path.Count > 0 && path.Count > currentPathIndex)
			{
				// move forward
				transform.position += transform.forward * speed * Time.deltaTime;

				// Facing is set after the move, so each frame's forward step heads toward the node
				// chosen on the previous frame.
				transform.LookAt(path[currentPathIndex].Position);

				// Within 1 unit the next node becomes the target; past the last node the count
				// check stops movement.
				if (Vector3.Distance(transform.position, path[currentPathIndex].Position) < 1f)
				{
					currentPathIndex++;
				}
			}
		}
	}
}

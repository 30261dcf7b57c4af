// Stand-in for the Unity navmesh API, written for this project's scripts; Unity itself is not
// rebuilt here. The walkable surface is a list of flat boxes that the host gives (Walkable).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public enum NavMeshPathStatus
    {
        PathComplete,
        PathInvalid
    }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Stand-in only: the walkable boxes of the active scene; their tops are the surface.</summary>
        public static readonly List<Bounds> Walkable = new List<Bounds>();

        private const float Tolerance = 0.01f;

        /// <summary>The nearest point on a walkable top within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            float best = float.PositiveInfinity;
            foreach (Bounds box in Walkable)
            {
                Vector3 onTop = ClosestOnTop(box, sourcePosition);
                float distance = Vector3.Distance(onTop, sourcePosition);
                if (distance <= maxDistance && distance < best)
                {
                    best = distance;
                    hit.position = onTop;
                }
            }
            return best < float.PositiveInfinity;
        }

        /// <summary>The nearest point on the border of the walkable box that holds, or is nearest to, the point.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit();
            if (Walkable.Count == 0)
            {
                return false;
            }
            Bounds box = Walkable.OrderBy(b => Vector3.Distance(ClosestOnTop(b, sourcePosition), sourcePosition)).First();
            Vector3 point = ClosestOnTop(box, sourcePosition);
            float toMinX = point.x - box.min.x, toMaxX = box.max.x - point.x;
            float toMinZ = point.z - box.min.z, toMaxZ = box.max.z - point.z;
            float nearest = Math.Min(Math.Min(toMinX, toMaxX), Math.Min(toMinZ, toMaxZ));
            if (nearest == toMinX) point.x = box.min.x;
            else if (nearest == toMaxX) point.x = box.max.x;
            else if (nearest == toMinZ) point.z = box.min.z;
            else point.z = box.max.z;
            hit.position = point;
            return true;
        }

        /// <summary>Complete when both ends lie on walkable boxes joined through overlapping or touching boxes.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            List<Bounds> reached = Walkable.Where(b => IsOn(b, sourcePosition)).ToList();
            for (int i = 0; i < reached.Count; i++)
            {
                reached.AddRange(Walkable.Where(b => !reached.Contains(b) && Touch(b, reached[i])).ToList());
            }
            path.status = reached.Any(b => IsOn(b, targetPosition)) ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return path.status == NavMeshPathStatus.PathComplete;
        }

        private static Vector3 ClosestOnTop(Bounds box, Vector3 point)
        {
            return new Vector3(Mathf.Clamp(point.x, box.min.x, box.max.x), box.max.y, Mathf.Clamp(point.z, box.min.z, box.max.z));
        }

        private static bool IsOn(Bounds box, Vector3 point)
        {
            return Vector3.Distance(ClosestOnTop(box, point), point) <= Tolerance;
        }

        private static bool Touch(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x + Tolerance && b.min.x <= a.max.x + Tolerance
                && a.min.y <= b.max.y + Tolerance && b.min.y <= a.max.y + Tolerance
                && a.min.z <= b.max.z + Tolerance && b.min.z <= a.max.z + Tolerance;
        }
    }
}

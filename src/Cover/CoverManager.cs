using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Onward.AI.Cover
{
    /// <summary>
    /// Provides methods to get access to the baked cover map
    /// </summary>
    public class CoverManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so other scripts can only rely on it from Start onward; the last manager
        /// to wake wins.
        /// </summary>
        public static CoverManager Instance;

        public CoverMapData Data;
        
        [Header("Bake Settings")]
        public CoverBakeSettings CoverBakeSettings;
        public MeshRenderer CoverCellBounds;
        public BoxCollider[] CoverBounds;
        public BoxCollider[] SubtractiveCoverBounds;
        public Transform[] MustBeReachable;

        private Dictionary<Vector3, CoverCell> cells;
        
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Without data the cell lookup is never built and later calls must not reach it.
            if (Data == null)
            {
                Debug.LogError("Cover Manager is missing cover data. " + SceneManager.GetActiveScene().name);
                return;
            }

            SetUpCells();
        }

        public CoverPointData GetBestCoverPoint(Vector3 currentPosition, Vector3 requiredCoverFromPosition, int searchRadius,
            bool lineOfSightWanted, bool forwardOnly, float maxDistance = -1f)
        {
            if (Data == null)
            {
                Debug.LogError("Cover Manager is missing cover data. " + SceneManager.GetActiveScene().name);
                return null;
            }

            // The searched cells are found around the rounded position of the agent, not the
            // attacker.
            Vector3 closestCell = GetClosestCell(currentPosition);

            if (cells.ContainsKey(closestCell))
                Debug.DrawLine(currentPosition, closestCell, Color.green, 5f);
            else
                Debug.DrawLine(currentPosition, closestCell, Color.red, 5f);
            
            List<CoverCell> cellsInRadius = GetCellsInRadius(closestCell, searchRadius);

            float bestScore = 0f;
            CoverPointData bestCoverPoint = null;
            CoverPointData coverPoint;
            float cellScore = 0f;
            
            for (int i = 0, c = cellsInRadius.Count; i < c; i++)
            {
                cellScore = cellsInRadius[i].GetBestCover(currentPosition, requiredCoverFromPosition, out coverPoint,
                    lineOfSightWanted, forwardOnly, maxDistance);

                // A cell returns 0 when it has no usable point, which this comparison skips.
                if (cellScore > bestScore && coverPoint != null)
                {
                    bestScore = cellScore;
                    bestCoverPoint = coverPoint;
                }
            }

            return bestCoverPoint;
        }

        public void SetCoverPointOccupation(CoverPointData coverPoint, bool occupied)
        {
            // CellPosition must match a key built from the data exactly, or the lookup throws.
            cells[coverPoint.CellPosition].SetCoverPointOccupation(coverPoint, occupied);
        }

        private void SetUpCells()
        {
            cells = new Dictionary<Vector3, CoverCell>();

            for (int i = 0, c = Data.CoverCells.Count; i < c; i++)
            {
                // Cells are keyed by exact Vector3 position; two cells at one position make Add
                // throw.
                cells.Add(Data.CoverCells[i].CellPosition, new CoverCell(Data.CoverCells[i]));
            }
        }

        private Vector3 GetClosestCell(Vector3 position)
        {
            // offsets
            Vector3 closestCell = new Vector3()
            {
                x = GetClosestAxis(position.x, Data.CellOffsetRemainder.x),
                y = GetClosestAxis(position.y, Data.CellOffsetRemainder.y),
                z = GetClosestAxis(position.z, Data.CellOffsetRemainder.z)
            };

            return closestCell;
        }

        private List<CoverCell> GetCellsInRadius(Vector3 centerCellPosition, int radius)
        {
            // Searches a cube of (2 × radius + 1) cells per side, e.g. radius 1 checks 27
            // positions.
            float offsetMax = radius * Data.CellInterval;
            List<CoverCell> cellsAroundCenter = new List<CoverCell>();

            Vector3 checkCell;

            // Float stepping can drift from the baked positions, and keys only match exact
            // vectors, so far cells in a large radius may be missed.
            for (float x = centerCellPosition.x - offsetMax, xMax = centerCellPosition.x + offsetMax; x <= xMax; x += Data.CellInterval)
            {
                for (float y = centerCellPosition.y - offsetMax, yMax = centerCellPosition.y + offsetMax; y <= yMax; y += Data.CellInterval)
                {
                    for (float z = centerCellPosition.z - offsetMax, zMax = centerCellPosition.z + offsetMax; z <= zMax; z += Data.CellInterval)
                    {
                        checkCell = new Vector3(x, y, z);

                        if (cells.ContainsKey(checkCell))
                        {
                            cellsAroundCenter.Add(cells[checkCell]);
                        }
                    }
                }
            }

            return cellsAroundCenter;
        }

        private float GetClosestAxis(float axis, float cellOffset)
        {
            // Snaps to the nearest grid position, a multiple of the interval plus the offset, e.g.
            // 7.4 with interval 2 and offset 0 gives 8.
            return Mathf.Round((axis - cellOffset) / Data.CellInterval) * Data.CellInterval + cellOffset;
        }
        
#if UNITY_EDITOR
        private void OnDrawGizmosSelected()
        {
            if (!Data)
            {
                return;
            }

            if (CoverCellBounds)
            {
                Gizmos.color = new Color(0, 1, 0);
                Gizmos.DrawWireCube(CoverCellBounds.bounds.center, CoverCellBounds.bounds.size);
            }

            // Gizmos may draw with no scene view or camera, so this stops before reading its
            // position.
            if (SceneView.currentDrawingSceneView == null || SceneView.currentDrawingSceneView.camera == null)
            {
                return;
            }

            Vector3 cameraPosition = SceneView.currentDrawingSceneView.camera.transform.position;
            
            for (int i = 0, c = Data.CoverCells.Count; i < c; i++)
            {
                // Only cells within 30 units of the scene camera are drawn, keeping large maps
                // responsive.
                if (Vector3.Distance(cameraPosition, Data.CoverCells[i].CellPosition) < 30f)
                    DrawCell(Data.CoverCells[i]);
            }
        }

        private void DrawCell(CoverCellData cell)
        {
            Gizmos.color = new Color(1, 0.35f, 0);
            Gizmos.DrawWireCube(cell.CellPosition, Vector3.one * CoverBakeSettings.CellSize);

            Handles.Label(cell.CellPosition, cell.CellPosition.ToString());

            for (int i = 0, c = cell.CoverPoints.Count; i < c; i++)
            {
                GUIStyle textStyle = new GUIStyle();
                textStyle.normal.textColor = Color.green;
                textStyle.fontStyle = FontStyle.Bold;

                Gizmos.color = new Color(0, 1, 0);
                Gizmos.DrawSphere(cell.CoverPoints[i].Position, 0.1f);

                Handles.color = new Color(0, 1, 0, 0.1f);
                // The arc is twice CoverAngle wide, matching the ± angle accepted by the cover
                // test.
                Handles.DrawSolidArc(cell.CoverPoints[i].Position, Vector3.up,
                    cell.CoverPoints[i].EndCoverDirection, cell.CoverPoints[i].CoverAngle * 2f, 1f);

                textStyle.normal.textColor = Color.green;
                Handles.Label(cell.CoverPoints[i].Position + Vector3.up * 0.4f, "Cover Type : " + cell.CoverPoints[i].CoverType.ToString(), textStyle);

                textStyle.normal.textColor = new Color(1, 0.25f, 0);
                Handles.Label(cell.CoverPoints[i].Position + Vector3.up * 0.5f, "Attack Type : " + cell.CoverPoints[i].ShootType.ToString(), textStyle);
            }
        }
#endif
    }
}

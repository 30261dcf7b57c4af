#if UNITY_EDITOR

using System;
using System.IO;
using System.Collections.Generic;

using Onward.Utilities;

using UnityEngine;
using UnityEditor;
using UnityEngine.SceneManagement;
using UnityEngine.AI;

namespace Onward.AI.Cover
{
    public class CoverBaker : EditorWindow
    {
        
        [MenuItem("PrivaVik/AI/Bake Cover")]
        public static void ShowWindow()
        {
            GetWindow(typeof(CoverBaker));
        }

        public static bool DebugOn = false; // Test Fields

        private string MapAssetPath = "Assets/Data/Cover/cover_map_";

        private CoverManager coverManager = null;




        private void OnGUI() // Creates baking button
        {
            GUILayout.Label("Create Cover Data");
            GUILayout.Space(15);

            if (GUILayout.Button("Cover Bake"))
            {
                Bake();
            }

            GUILayout.Space(15);
            DebugOn = GUILayout.Toggle(DebugOn, "Debug Logs On:");

        }


        private void OnInspectorUpdate()
        {
            Repaint();
        }

        private void Bake()
        {
            Debug.Log("Started cover bake!");

            coverManager = FindObjectOfType<CoverManager>();

            if (coverManager == null)
            {
                Debug.LogError("CoverBake could not find CoverSystem in scene");
                return;
            }

            if (coverManager.Data == null)
            {
                coverManager.Data = LoadOrCreateAsset();
            }


            SetupCells();

            EditorUtility.SetDirty(coverManager.Data);
            EditorUtility.SetDirty(coverManager);
            EditorUtility.SetDirty(coverManager.gameObject);

            AssetDatabase.SaveAssets();

            var scene = SceneManager.GetActiveScene();
            UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(scene);
            UnityEditor.SceneManagement.EditorSceneManager.SaveScene(scene);

            Debug.Log("Cover Bake Complete!");
            EditorUtility.DisplayDialog("Success!", "The cover points finished baking and have been saved to: Assets/Data/Cover/" + coverManager.Data.name, "Alright!");
        }

        private CoverMapData LoadOrCreateAsset()
        {
            CoverMapData mapData = AssetDatabase.LoadAssetAtPath(MapAssetPath + SceneManager.GetActiveScene().name + ".asset", typeof(CoverMapData)) as CoverMapData;
            if (mapData != null)
            {
                return mapData;
            }

            mapData = (CoverMapData)ScriptableObject.CreateInstance(typeof(CoverMapData));
            AssetDatabase.CreateAsset(mapData, MapAssetPath + SceneManager.GetActiveScene().name + ".asset");
            AssetDatabase.SaveAssets();

            return mapData;
        }









        // ========================([ Process Actions ])========================


        #region Setup Cells!


        // ========================([ Primary Methods ])========================


        private void SetupCells()
        {
            Bounds coverBounds = coverManager.CoverCellBounds.bounds;

            Vector3 startCellPosition = coverBounds.center;

            // Funky offsets to start on a nice grid position
            float halfCellSize = coverManager.CoverBakeSettings.CellSize * 0.5f;
            startCellPosition.x -= Mathf.FloorToInt(coverBounds.size.x * 0.5f - halfCellSize);
            startCellPosition.y -= Mathf.FloorToInt(coverBounds.size.y * 0.5f - halfCellSize);
            startCellPosition.z -= Mathf.FloorToInt(coverBounds.size.z * 0.5f - halfCellSize);

            startCellPosition.x = Mathf.FloorToInt(startCellPosition.x / coverManager.CoverBakeSettings.CellSize) * coverManager.CoverBakeSettings.CellSize;
            startCellPosition.y = Mathf.FloorToInt(startCellPosition.y / coverManager.CoverBakeSettings.CellSize) * coverManager.CoverBakeSettings.CellSize;
            startCellPosition.z = Mathf.FloorToInt(startCellPosition.z / coverManager.CoverBakeSettings.CellSize) * coverManager.CoverBakeSettings.CellSize;

            int rows = Mathf.CeilToInt(coverBounds.size.x / coverManager.CoverBakeSettings.CellSize) + 1;
            int columns = Mathf.CeilToInt(coverBounds.size.y / coverManager.CoverBakeSettings.CellSize) + 1;
            int heights = Mathf.CeilToInt(coverBounds.size.z / coverManager.CoverBakeSettings.CellSize) + 1;
            coverManager.Data.CoverCells = new List<CoverCellData>();

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    for (int height = 0; height < heights; height++)
                    {
                        coverManager.Data.CoverCells.Add(new CoverCellData { CellPosition = startCellPosition + new Vector3(row, column, height) * coverManager.CoverBakeSettings.CellSize, CoverPoints = new List<CoverPointData>() });
                    }
                }
            }

            coverManager.Data.StartCellPosition = coverManager.Data.CoverCells[0].CellPosition;
            coverManager.Data.CellOffsetRemainder = new Vector3(coverManager.Data.CoverCells[0].CellPosition.x % coverManager.CoverBakeSettings.CellSize, coverManager.Data.CoverCells[0].CellPosition.y % coverManager.CoverBakeSettings.CellSize, coverManager.Data.CoverCells[0].CellPosition.z % coverManager.CoverBakeSettings.CellSize);
            coverManager.Data.CellInterval = coverManager.CoverBakeSettings.CellSize;

            // Setup each cell
            for (int i = coverManager.Data.CoverCells.Count - 1; i >= 0; i--)
            {
                SetupCoverPointsInCell(coverManager.Data.CoverCells[i]);

                // Cull
                if (coverManager.Data.CoverCells[i].CoverPoints.Count == 0)
                {
                    coverManager.Data.CoverCells.RemoveAt(i);
                }
            }
        }

        private void SetupCoverPointsInCell(CoverCellData cell)
        {
            List<Vector3> samplePoints = new List<Vector3>();

            // Sample points in a cube scheme
            SamplePositions(cell, ref samplePoints);

            // Snap to edges
            SnapEdges(cell, ref samplePoints);

            // Remove NavMesh nodes that are unreachable
            CullUnreachable(ref samplePoints);

            // Remove NavMesh nodes that are too close to existing NavMesh nodes
            CullCloseness(ref samplePoints);

            // Setup cell and cover details
            CreateCoverPoints(cell, ref samplePoints);
        }

        private void SamplePositions(CoverCellData cell, ref List<Vector3> samples)
        {
            NavMeshHit navmeshHit;

            int xSamples = (int)(coverManager.CoverBakeSettings.CellSize / coverManager.CoverBakeSettings.BakeInterval);
            int ySamples = (int)(coverManager.CoverBakeSettings.CellSize / coverManager.CoverBakeSettings.BakeInterval);
            int zSamples = (int)(coverManager.CoverBakeSettings.CellSize / coverManager.CoverBakeSettings.BakeInterval);

            for (int i = 0; i < xSamples; i++)
            {
                for (int j = 0; j < ySamples; j++)
                {
                    for (int k = 0; k < zSamples; k++)
                    {
                        float halfCellSize = coverManager.CoverBakeSettings.CellSize * 0.5f;
                        Vector3 samplePosition = cell.CellPosition + new Vector3(halfCellSize - (i * coverManager.CoverBakeSettings.BakeInterval), halfCellSize - (j * coverManager.CoverBakeSettings.BakeInterval), halfCellSize - (k * coverManager.CoverBakeSettings.BakeInterval));

                        if (DebugOn)
                            Debug.DrawLine(samplePosition, samplePosition + Vector3.up * 0.5f, Color.green, 5f);

                        if (isOutsideOfInverseBounds(samplePosition))
                        {
                            if (NavMesh.SamplePosition(samplePosition, out navmeshHit, coverManager.CoverBakeSettings.BakeInterval, NavMesh.AllAreas))
                            {
                                if (isOutsideOfInverseBounds(navmeshHit.position))
                                {
                                    samples.Add(navmeshHit.position);
                                }
                            }
                        }
                    }
                }
            }

            if (DebugOn)
                Debug.Log("TotalSamples = " + samples.Count.ToString());
        }

        private bool isOutsideOfInverseBounds(Vector3 samplePosition)
        {
            if (coverManager.SubtractiveCoverBounds == null || coverManager.SubtractiveCoverBounds.Length == 0)
            {
                return true;
            }
            else
            {
                Collider curCollider;
                for (int i = 0; i < coverManager.SubtractiveCoverBounds.Length; i++)
                {
                    curCollider = coverManager.SubtractiveCoverBounds[i];
                    curCollider.enabled = true;
                    if (curCollider.bounds.Contains(samplePosition))
                    {
                        curCollider.enabled = false;
                        return false;
                    }
                    curCollider.enabled = false;
                }

                return true;
            }
        }

        private void SnapEdges(CoverCellData cellData, ref List<Vector3> samples)
        {
            if (!coverManager.CoverBakeSettings.DoEdgeSnap)
            {
                return;
            }


            List<Vector3> edgeSnaplocations = new List<Vector3>();
            NavMeshHit edgeHit;

            for (int i = 0; i < samples.Count; i++)
            {
                if (NavMesh.FindClosestEdge(samples[i], out edgeHit, NavMesh.AllAreas) && isOutsideOfInverseBounds(edgeHit.position) && IsInCell(cellData, edgeHit.position))
                {
                    edgeSnaplocations.Add(edgeHit.position);
                }
            }

            samples = edgeSnaplocations;

            if (DebugOn)
                Debug.Log("TotalSamples after edge snap = " + samples.Count.ToString());
        }

        private bool IsInCell(CoverCellData cellData, Vector3 position)
        {
            float x1 = cellData.CellPosition.x - coverManager.CoverBakeSettings.CellSize * 0.5f;
            float x2 = cellData.CellPosition.x + coverManager.CoverBakeSettings.CellSize * 0.5f;

            float y1 = cellData.CellPosition.y - coverManager.CoverBakeSettings.CellSize * 0.5f;
            float y2 = cellData.CellPosition.y + coverManager.CoverBakeSettings.CellSize * 0.5f;

            float z1 = cellData.CellPosition.z - coverManager.CoverBakeSettings.CellSize * 0.5f;
            float z2 = cellData.CellPosition.z + coverManager.CoverBakeSettings.CellSize * 0.5f;

            return position.x > x1 && position.x < x2 && position.y > y1 && position.y < y2 && position.z > z1 && position.z < z2;
        }

        public static bool ArePositionsWithinDistance(in Vector3 pos1, in Vector3 pos2, in float dist, in bool checkEquals = false)
        {
            if (!checkEquals)
            {
                return (pos1 - pos2).sqrMagnitude < dist * dist;
            }
            else
            {
                return (pos1 - pos2).sqrMagnitude <= dist * dist;
            }
        }
        private void CullCloseness(ref List<Vector3> samples)
        {
            if (coverManager.CoverBakeSettings.BakeCullClose <= 0)
            {
                return;
            }


            for (int i = samples.Count - 1; i >= 0; i--)
            {
                Vector3 posOne = samples[i];
                for (int j = i; j >= 0; j--)
                {
                    if (i != j)
                    {
                        Vector3 posTwo = samples[j];
                        if (ArePositionsWithinDistance(posOne, posTwo, coverManager.CoverBakeSettings.BakeCullClose))
                        {
                            samples.RemoveAt(j);
                            i--;
                            continue;
                        }
                    }
                }
            }

            if (DebugOn)
                Debug.Log("TotalSamples after culling closeness = " + samples.Count.ToString());
        }

        private void CullUnreachable(ref List<Vector3> samples)
        {
            if (coverManager.MustBeReachable == null || coverManager.MustBeReachable.Length == 0)
            {
                return;
            }


            NavMeshHit navMeshSample;

            for (int i = samples.Count - 1; i >= 0; i--)
            {
                bool reachableFromAll = true;
                for (int j = 0; j < coverManager.MustBeReachable.Length; j++)
                {
                    if (NavMesh.SamplePosition(coverManager.MustBeReachable[j].position, out navMeshSample, coverManager.CoverBakeSettings.BakeInterval, NavMesh.AllAreas))
                    {
                        NavMeshPath path = new NavMeshPath();
                        NavMesh.CalculatePath(samples[i], navMeshSample.position, NavMesh.AllAreas, path);
                        switch (path.status)
                        {
                            case NavMeshPathStatus.PathComplete:
                                if (DebugOn)
                                    Debug.Log("Can reach position. Path Status = " + path.status.ToString());
                                break;
                            default:
                                reachableFromAll = false;
                                if (DebugOn)
                                    Debug.Log("Can't reach position. Path status = " + path.status.ToString());
                                break;
                        }
                    }
                    else
                    {
                        reachableFromAll = false;
                        if (DebugOn)
                            Debug.Log("Can't reach position. Could not snap target to NavMesh");
                    }
                }

                if (!reachableFromAll)
                {
                    samples.RemoveAt(i);
                }
            }

            if (DebugOn)
                Debug.Log("TotalSamples after culling unreachable = " + samples.Count.ToString());
        }

        private void CreateCoverPoints(CoverCellData cell, ref List<Vector3> samples)
        {
            cell.CoverPoints.Clear();

            for (int i = 0; i < samples.Count; i++)
            {
                CoverPointData coverPoint = new CoverPointData();
                coverPoint.Position = samples[i];
                coverPoint.CellPosition = cell.CellPosition;

                bool hasCover = TestForCover(coverPoint);
                if (hasCover)
                {
                    cell.CoverPoints.Add(coverPoint);
                }
            }
        }

        private bool TestForCover(CoverPointData coverPoint)
        {
            bool hasCover = false;

            CoverInfo? highestCover = GetCoverAtHeight(coverPoint.Position, coverManager.CoverBakeSettings.CrouchCoverHeight, coverManager.CoverBakeSettings.CrouchShootingHeight, coverManager.CoverBakeSettings.StandingShootingHeight);
            if (highestCover.HasValue)
            {
                hasCover = true;

                coverPoint.CoverAngle = highestCover.Value.CoverAngle;
                coverPoint.CoverDirection = highestCover.Value.CoverDirection;
                coverPoint.CoverAngle = highestCover.Value.CoverAngle;
                coverPoint.StartCoverDirection = highestCover.Value.StartCoverDirection;
                coverPoint.EndCoverDirection = highestCover.Value.EndCoverDirection;

                coverPoint.CoverType = CoverType.Crouching;
                coverPoint.ShootType = highestCover.Value.AttackStanceType;
            }

            return hasCover;
        }

        // ========== Primary Helper Methods ========== //

        private CoverInfo? GetCoverAtHeight(Vector3 position, float height, float crouchShotHeight, float standingShotHeight)
        {
            float bestStart = 0;
            float bestEnd = 0;
            float bestSize = 0;
            CoverType coverType = CoverType.Crouching;

            float curStart = 0;
            float curEnd = 0;
            float curSize = 0;
            bool started = false;

            float numSegments = 360.0f / coverManager.CoverBakeSettings.CoverArcInterval;

            Vector3 originatingPos = position + Vector3.up * height;
            Vector3 originatingCrouchShotPos = position + Vector3.up * crouchShotHeight;
            Vector3 originatingStandingShotPos = position + Vector3.up * standingShotHeight;

            Vector3 targetPos = MathUtilities.GetPointOnACircleFromDegrees(coverManager.CoverBakeSettings.CoverArcCheckDistance, 0 * coverManager.CoverBakeSettings.CoverArcInterval, originatingPos);
            float firstIndex = 0;

            if (Physics.Linecast(originatingPos, targetPos, coverManager.CoverBakeSettings.SafeMask))
            {
                // Obstructed :(
                bool hasInitialIndex = false;
                int currentIndex = 0;

                while (!hasInitialIndex && currentIndex < numSegments)
                {
                    currentIndex++;
                    targetPos = MathUtilities.GetPointOnACircleFromDegrees(coverManager.CoverBakeSettings.CoverArcCheckDistance, (-currentIndex) * coverManager.CoverBakeSettings.CoverArcInterval, originatingPos);
                    if (!Physics.Linecast(originatingPos, targetPos, coverManager.CoverBakeSettings.SafeMask))
                    {
                        hasInitialIndex = true;
                        firstIndex = -currentIndex;
                    }
                }
            }


            for (int i = (int)firstIndex; i < numSegments; i++)
            {
                targetPos = MathUtilities.GetPointOnACircleFromDegrees(coverManager.CoverBakeSettings.CoverArcCheckDistance, i * coverManager.CoverBakeSettings.CoverArcInterval, originatingPos);
                if (Physics.Linecast(originatingPos, targetPos, coverManager.CoverBakeSettings.SafeMask))
                {
                    targetPos = MathUtilities.GetPointOnACircleFromDegrees(coverManager.CoverBakeSettings.ShootingArcCheckDistance, i * coverManager.CoverBakeSettings.CoverArcInterval, originatingCrouchShotPos);
                    if (Physics.Linecast(originatingCrouchShotPos, targetPos, coverManager.CoverBakeSettings.SafeMask))
                    {
                        // HAS OBSTRUCTION AT CROUCH
                        targetPos = MathUtilities.GetPointOnACircleFromDegrees(coverManager.CoverBakeSettings.ShootingArcCheckDistance, i * coverManager.CoverBakeSettings.CoverArcInterval, originatingStandingShotPos);
                        if (Physics.Linecast(originatingStandingShotPos, targetPos, coverManager.CoverBakeSettings.SafeMask))
                        {
                            started = false;
                            if (curSize > bestSize)
                            {
                                bestStart = curStart;
                                bestEnd = curEnd;
                                bestSize = curSize;
                            }
                            continue;
                        }
                        else
                            coverType = CoverType.Standing;
                    }

                    Debug.DrawLine(originatingPos, targetPos, Color.green, 2f);
                    if (started)
                    {
                        curEnd = i * coverManager.CoverBakeSettings.CoverArcInterval;
                        curSize++;
                    }
                    else
                    {
                        started = true;
                        curStart = i * coverManager.CoverBakeSettings.CoverArcInterval;
                        curSize = 0;
                    }
                }
                else
                {
                    Debug.DrawLine(originatingPos, targetPos, Color.red, 2f);
                    started = false;
                    if (curSize > bestSize)
                    {
                        bestStart = curStart;
                        bestEnd = curEnd;
                        bestSize = curSize;
                    }
                }

                
            }

            if (curSize > bestSize)
            {
                bestStart = curStart;
                bestEnd = curEnd;
                bestSize = curSize;
            }

            float totalSize = (bestSize * coverManager.CoverBakeSettings.CoverArcInterval);
            if (totalSize >= coverManager.CoverBakeSettings.MinCoverArcSize)
            {
                float angle = (bestSize * 0.5f) * coverManager.CoverBakeSettings.CoverArcInterval;

                CoverInfo returnData = new CoverInfo
                {
                    CoverAngle = angle,
                    StartCoverDirection = MathUtilities.GetDirectionFromDegrees(bestStart),
                    CoverDirection = MathUtilities.GetDirectionFromDegrees(angle + bestStart),
                    EndCoverDirection = MathUtilities.GetDirectionFromDegrees(bestEnd),
                    StartAngle = bestStart,
                    EndAngle = bestEnd,
                    AttackStanceType = coverType
                };
                return returnData;
            }

            return null;
        }

        private struct CoverInfo
        {
            public Vector3 CoverDirection; // Direction the cover object is facing
            public Vector3 StartCoverDirection; // Start Position of the arc of cover
            public Vector3 EndCoverDirection; // End Position of the arc of cover
            public float CoverAngle; // Angle of cover
            public float StartAngle;
            public float EndAngle;
            public CoverType AttackStanceType; // How high the cover raycasts are 
        }



        #endregion

    }
}
#endif

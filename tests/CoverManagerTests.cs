/*
 * These tests drive CoverManager over hand-made cover data instead of a bake. Started builds a
 * scene with one wall box, sets the cell bounds, optionally fills three cells (at x 0, 10 and
 * 100), and sends Awake and Start. Best then asks for cover for an agent at the origin against an
 * attacker at (20, 0, 0). The tests vary the sight and forward flags, the cell radius, the
 * distance limit, occupation and the grid offset. A last test checks what OnDrawGizmosSelected
 * records with and without a scene camera.
 */
using System.Linq;
using Onward.AI.Cover;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CoverManagerTests
    {
        /// <summary>
        /// Every point has a 60 degree half arc, crouching cover and a standing shot; only the
        /// position, the ±X facing and the cell differ.
        /// </summary>
        static CoverPointData Point(float x, float z, float facingX, float cellX) => new CoverPointData
        {
            Position = new Vector3(x, 0, z), CellPosition = new Vector3(cellX, 0, 0), CoverDirection = new Vector3(facingX, 0, 0),
            CoverAngle = 60, EndCoverDirection = new Vector3(0, 0, -1), CoverType = CoverType.Crouching, ShootType = CoverType.Standing
        };

        // In cell 0: ahead, hidden by the wall from (20, 0, 0); behind and facing away; beside and behind. In cell 10: ahead.
        static readonly CoverPointData Ahead = Point(2, 0, 1, 0), Away = Point(-1.5f, 0, -1, 0), Beside = Point(-1, 1.5f, 1, 0), Far = Point(7, 0, 1, 10);

        static CoverManager Started(string scene, bool withData = true)
        {
            Level.New(scene);
            // The wall spans x 3.5..4.5 and z -0.5..0.5. The line from (20, 0, 0) to Ahead at (2,
            // 0, 0) passes through it, while the line to Beside crosses x = 4 at z ≈ 1.14 and
            // misses it.
            Level.Box("Wall", new Vector3(4, 2.5f, 0), new Vector3(1, 5, 1));
            GameObject holder = new GameObject("CoverManager");
            CoverManager manager = holder.AddComponent<CoverManager>();
            manager.CoverBakeSettings = ScriptableObject.CreateInstance<CoverBakeSettings>();
            manager.CoverCellBounds = holder.AddComponent<MeshRenderer>();
            // The cell area spans x -5..15 and z -5..5, so the cell at x = 100 lies outside it.
            manager.CoverCellBounds.bounds = new Bounds(new Vector3(5, 0, 0), new Vector3(20, 2, 10));
            if (withData)
            {
                manager.Data = ScriptableObject.CreateInstance<CoverMapData>();
                manager.Data.CellInterval = 10;
                manager.Data.CoverCells.Add(new CoverCellData { CellPosition = Vector3.zero, CoverPoints = { Ahead, Away, Beside } });
                manager.Data.CoverCells.Add(new CoverCellData { CellPosition = new Vector3(10, 0, 0), CoverPoints = { Far } });
                manager.Data.CoverCells.Add(new CoverCellData { CellPosition = new Vector3(100, 0, 0), CoverPoints = { Point(100, 0, 1, 100) } });
            }
            Level.Send(manager, "Awake", "Start");
            return manager;
        }

        static CoverPointData Best(CoverManager manager, int radius, bool sight, bool forward, float maxDistance = -1)
        {
            // A maxDistance of -1 is the default used by every call that does not pass a limit.
            return manager.GetBestCoverPoint(new Vector3(0, 0, 0), new Vector3(20, 0, 0), radius, sight, forward, maxDistance);
        }

        [Fact]
        public void WithoutDataStartAndSearchLogAndGiveNull()
        {
            CoverManager manager = Started("CoverNoData", false);
            Assert.Null(Best(manager, 1, true, false));
            // Two matching logs are expected, one from the startup messages and one from the
            // search.
            Assert.Equal(2, StandIn.Logs.Count(l => l == "[Error] Cover Manager is missing cover data. CoverNoData"));
        }

        [Fact]
        public void BestCoverIsTheClosestFittingPoint()
        {
            CoverManager manager = Started("CoverBest");
            // Away (1.5 from the agent) faces away from the attacker. With sight on, Beside (about
            // 1.80) is chosen over Ahead (2.0), which the wall hides; with sight off, Ahead wins
            // over the closer Beside.
            Assert.Same(Beside, Best(manager, 1, true, false));
            Assert.Same(Ahead, Best(manager, 1, false, false));
            // With forward on, Beside (behind the agent) and Ahead (hidden) drop out, leaving Far
            // in the neighbouring cell at x = 10, which radius 1 includes.
            Assert.Same(Far, Best(manager, 1, true, true));
            // Radius 0 searches only the agent's own cell, where no point fits both flags.
            Assert.Null(Best(manager, 0, true, true));
            // Far is 7 from the agent, beyond the limit of 5.
            Assert.Null(Best(manager, 1, true, true, 5));

            // A grid that starts off the multiples of the interval.
            manager.Data.CellOffsetRemainder.x = 3;
            manager.Data.CoverCells.ForEach(c => c.CellPosition.x += 3);
            // Start is sent again so the manager rebuilds its cells from the shifted positions;
            // the agent at the origin then falls in the cell at x = 3, which holds Beside.
            StandIn.Send(manager, "Start");
            Assert.Same(Beside, Best(manager, 0, true, false));
        }

        [Fact]
        public void HeightsAreTheAgentsAndTheAttackersOwn()
        {
            Level.New("CoverHigh");
            Level.Box("Wall", new Vector3(4, 52.5f, 0), new Vector3(1, 5, 1));
            CoverPointData ahead = Point(2, 0, 1, 0), beside = Point(-1, 1.5f, 1, 0);
            ahead.Position.y = beside.Position.y = 50;
            // The cell is built straight from data, without a manager; the same choices as at
            // ground level show that the agent's and attacker's y of 50 are used as given.
            CoverCell cell = new CoverCell(new CoverCellData { CoverPoints = { ahead, beside } });
            Vector3 agent = new Vector3(0, 50, 0), attacker = new Vector3(20, 50, 0);
            cell.GetBestCover(agent, attacker, out CoverPointData got, true, false);
            Assert.Same(beside, got);
            cell.GetBestCover(agent, attacker, out got, false, false);
            Assert.Same(ahead, got);
        }

        [Fact]
        public void OccupiedPointsAreSkippedUntilFreed()
        {
            CoverManager manager = Started("CoverOccupied");
            manager.SetCoverPointOccupation(Beside, true);
            // With Beside taken, and Ahead and Away unfit, the search falls through to Far in the
            // next cell.
            Assert.Same(Far, Best(manager, 1, true, false));
            manager.SetCoverPointOccupation(Beside, false);
            Assert.Same(Beside, Best(manager, 1, true, false));
        }

        [Fact]
        public void GizmosDrawTheCellsNearTheSceneCamera()
        {
            CoverManager manager = Started("CoverGizmos");
            StandIn.Send(manager, "OnDrawGizmosSelected");
            // With no scene camera, only the whole cell area is drawn, in the Gizmos colour.
            Assert.Equal(new[] { "Gizmos.WireCube (5.00, 0.00, 0.00) (20.00, 2.00, 10.00) RGBA(0.000, 1.000, 0.000, 1.000)" }, StandIn.Drawn);

            // Clearing first makes sure the counts below include only the second call.
            StandIn.Drawn.Clear();
            SceneView.currentDrawingSceneView.camera = new GameObject("Scene camera").AddComponent<Camera>();
            SceneView.currentDrawingSceneView.camera.transform.position = new Vector3(0, 10, 0);
            StandIn.Send(manager, "OnDrawGizmosSelected");
            // Each cell near the camera is drawn as a 10 by 10 by 10 cube on its position. The
            // points show up as spheres, a 120 degree arc from the end direction (twice
            // CoverAngle), and type labels raised 0.4 and 0.5 above the point.
            Assert.Contains("Gizmos.WireCube (10.00, 0.00, 0.00) (10.00, 10.00, 10.00) RGBA(1.000, 0.350, 0.000, 1.000)", StandIn.Drawn);
            Assert.Contains("Handles.Label (0.00, 0.00, 0.00) (0.00, 0.00, 0.00)", StandIn.Drawn);
            Assert.Contains("Gizmos.Sphere (-1.00, 0.00, 1.50) 0.1 RGBA(0.000, 1.000, 0.000, 1.000)", StandIn.Drawn);
            Assert.Contains("Handles.SolidArc (2.00, 0.00, 0.00) (0.00, 0.00, -1.00) 120 1 RGBA(0.000, 1.000, 0.000, 0.100)", StandIn.Drawn);
            Assert.Contains("Handles.Label (7.00, 0.40, 0.00) Cover Type : Crouching RGBA(0.000, 1.000, 0.000, 1.000)", StandIn.Drawn);
            Assert.Contains("Handles.Label (7.00, 0.50, 0.00) Attack Type : Standing RGBA(1.000, 0.250, 0.000, 1.000)", StandIn.Drawn);
            // Exactly two cell cubes are drawn, for the cells at 0 and 10; the cell at 100 is
            // never drawn.
            Assert.Equal(2, StandIn.Drawn.Count(d => d.StartsWith("Gizmos.WireCube") && d.Contains("(10.00, 10.00, 10.00)")));
            Assert.DoesNotContain(StandIn.Drawn, d => d.Contains("(100.00"));
        }
    }
}

/*
 * These tests bake cover points with the editor's CoverBaker and check the asset it produces.
 * CoverLevel builds a scene with walkable patches, a CoverManager and its settings. Wall adds box
 * obstacles on the masked layer. Bake then runs the menu item, opens the window and clicks its
 * button through the StandIn queues. The assertions read the resulting CoverMapData: asset and
 * dialog text, grid alignment, arc sizes, spacing, facing directions and the regions where culling
 * must leave no points. A last test pins down whether the distance check is strict.
 */
using System.IO;
using System.Linq;
using Onward.AI.Cover;
using UnityEditor;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
    public class CoverBakerTests
    {
        /// <summary>
        /// The settings mask 1 &lt;&lt; 8 (256), so only boxes placed on this layer are treated as
        /// walls by the bake.
        /// </summary>
        const int WallLayer = 8;

        /// <summary>A scene with a CoverManager whose settings mask the walls' layer, over cellBounds.</summary>
        public static CoverManager CoverLevel(string scene, Bounds cellBounds, params Bounds[] walkable)
        {
            Level.New(scene);
            Level.Floor();
            NavMesh.Walkable.AddRange(walkable);
            GameObject holder = new GameObject("CoverManager");
            CoverManager manager = holder.AddComponent<CoverManager>();
            manager.CoverBakeSettings = ScriptableObject.CreateInstance<CoverBakeSettings>();
            manager.CoverBakeSettings.SafeMask = 1 << WallLayer;
            // The renderer on the holder only supplies bounds; setting them here fixes the area
            // that the bake divides into cells.
            manager.CoverCellBounds = holder.AddComponent<MeshRenderer>();
            manager.CoverCellBounds.bounds = cellBounds;
            return manager;
        }

        static void Wall(float minX, float maxX, float minZ, float maxZ, float height)
        {
            // The centre sits at half the height, so the box stands on y = 0. For example,
            // Wall(8.5, 9.5, -8, 8, 1.2) gives centre (9, 0.6, 0) and size (1, 1.2, 16).
            Level.Box("Wall", new Vector3((minX + maxX) / 2, height / 2, (minZ + maxZ) / 2), new Vector3(maxX - minX, height, maxZ - minZ), WallLayer);
        }

        public static EditorWindow Bake()
        {
            // Asserting the result checks that the menu path is registered before the window is
            // fetched.
            Assert.True(EditorApplication.ExecuteMenuItem("PrivaVik/AI/Bake Cover"));
            EditorWindow window = EditorWindow.GetWindow(typeof(CoverBaker));
            // The click must be queued before OnGUI, because Button returns true only by removing
            // a queued click. That also means a later OnGUI without a new click does not bake
            // again.
            StandIn.Clicks.Add("Cover Bake");
            StandIn.Send(window, "OnGUI");
            return window;
        }

        /// <summary>
        /// A zero-height box at y = 0; for example, Flat(-2, 2, -2, 2) is centred on the origin
        /// with size (4, 0, 4).
        /// </summary>
        static Bounds Flat(float minX, float maxX, float minZ, float maxZ) => new Bounds(new Vector3((minX + maxX) / 2, 0, (minZ + maxZ) / 2), new Vector3(maxX - minX, 0, maxZ - minZ));

        [Fact]
        public void WindowShowsItsGuiAndLogsSampleCountsWhenDebugIsOn()
        {
            // With no CoverManager in the scene, the bake can only log its error, and the window's
            // three controls are listed in order.
            Level.New("BakeNoManager");
            EditorWindow window = Bake();
            Assert.Contains("[Error] CoverBake could not find CoverSystem in scene", StandIn.Logs);
            Assert.Equal(new[] { "Create Cover Data", "[Cover Bake]", "Debug Logs On: False" }, StandIn.Shown);

            CoverManager manager = CoverLevel("BakeDebug", new Bounds(Vector3.zero, new Vector3(10, 2, 10)), Flat(-2, 2, -2, 2));
            manager.MustBeReachable = new[] { manager.transform };
            // The typed value is taken by the next field with this label, so the OnGUI below turns
            // the static CoverBaker.DebugOn on. The finally block switches it back so later tests
            // bake without debug logs.
            StandIn.Typed["Debug Logs On:"] = true;
            StandIn.Send(window, "OnGUI");
            try
            {
                Bake();
            }
            finally
            {
                CoverBaker.DebugOn = false;
            }
            // Each of the four sample-count steps must log at least one line while debug is on.
            foreach (string step in new[] { "TotalSamples = ", "TotalSamples after edge snap = ", "TotalSamples after culling unreachable = ", "TotalSamples after culling closeness = " })
            {
                Assert.Contains(StandIn.Logs, l => l.StartsWith(step));
            }
        }

        [Fact]
        public void BakeKeepsTheCoveredPointsOfTheLevel()
        {
            // The 20 by 20 cell area holds the main square (-8..8) and a separate patch at x
            // 10..12 that is not connected to it.
            CoverManager manager = CoverLevel("BakeLevel", new Bounds(Vector3.zero, new Vector3(20, 2, 20)),
                Flat(-8, 8, -8, 8), Flat(10, 12, -2, 2));
            Wall(8.5f, 9.5f, -8, 8, 1.2f);   // east: between the two shooting heights
            Wall(-9.5f, -8.5f, -8, 8, 0.6f); // west: under the crouch shot
            Wall(-8, 8, 8.5f, 9.5f, 3f);     // north: over the standing shot; the south is open
            // The box spans x -9..-7 and z -8..-3. That is why the west points are looked for only
            // from z = -3 and none may lie at x < -7, z < -3.
            GameObject subtractive = Level.Box("Subtractive", new Vector3(-8, 0, -5.5f), new Vector3(2, 2, 5));
            manager.SubtractiveCoverBounds = new[] { subtractive.GetComponent<BoxCollider>() };
            // Points that cannot reach the manager's position are culled, which empties the
            // detached patch checked at x > 9.
            manager.MustBeReachable = new[] { manager.transform };
            Bake();

            // The asset, its file and the success dialog are all named after the scene.
            Assert.Equal("cover_map_BakeLevel", manager.Data.name);
            Assert.True(File.Exists("Assets/Data/Cover/cover_map_BakeLevel.asset"));
            Assert.Equal("Success!: The cover points finished baking and have been saved to: Assets/Data/Cover/cover_map_BakeLevel", StandIn.Dialogs.Last());
            Assert.Contains("SaveScene BakeLevel", StandIn.SceneCalls);
            Assert.Equal(10, manager.Data.CellInterval);
            CoverPointData[] points = manager.Data.CoverCells.SelectMany(c => c.CoverPoints).ToArray();
            foreach (CoverCellData cell in manager.Data.CoverCells)
            {
                Assert.NotEmpty(cell.CoverPoints);
                Assert.Equal(0, cell.CellPosition.x % 10);
                Assert.Equal(0, cell.CellPosition.z % 10);
                Assert.All(cell.CoverPoints, p => Assert.Equal(cell.CellPosition, p.CellPosition));
                // Each point lies within 5 of its cell on x, so a point at x = 8 must belong to
                // the cell at x = 10 (5..15), not the one at 0.
                Assert.All(cell.CoverPoints, p => Assert.True(Mathf.Clamp(p.Position.x, cell.CellPosition.x - 5, cell.CellPosition.x + 5) == p.Position.x));
            }
            for (int i = 0; i < points.Length; i++)
            {
                Assert.Equal(CoverType.Crouching, points[i].CoverType);
                // The start-to-end arc is roughly twice CoverAngle, with 6 degrees of slack; for
                // CoverAngle 75, the arc must exceed 144 degrees.
                Assert.True(Vector3.Angle(points[i].StartCoverDirection, points[i].EndCoverDirection) > 2 * points[i].CoverAngle - 6);
                Assert.True(points[i].CoverAngle * 2 >= manager.CoverBakeSettings.MinCoverArcSize);
                for (int j = i + 1; j < points.Length; j++)
                {
                    // Every pair of points is at least BakeCullClose apart, which is what the
                    // closeness culling keeps.
                    Assert.True(Vector3.Distance(points[i].Position, points[j].Position) >= manager.CoverBakeSettings.BakeCullClose);
                }
            }

            // The z range stays away from the corners. The 1.2 high east wall hides a crouching
            // agent but not a standing one, so these points shoot standing with a 75 degree half
            // arc facing +X.
            CoverPointData[] east = points.Where(p => p.Position.x == 8 && Mathf.Clamp(p.Position.z, -6, 6) == p.Position.z).ToArray();
            CoverPointData[] west = points.Where(p => p.Position.x == -8 && Mathf.Clamp(p.Position.z, -3, 6) == p.Position.z).ToArray();
            Assert.True(east.Length >= 4 && west.Length >= 3);
            Assert.All(east, p => Assert.True(Vector3.Angle(p.CoverDirection, new Vector3(1, 0, 0)) < 3 && p.CoverAngle == 75 && p.ShootType == CoverType.Standing));
            Assert.All(west, p => Assert.True(Vector3.Angle(p.CoverDirection, new Vector3(-1, 0, 0)) < 3 && p.ShootType == CoverType.Crouching));
            // None behind the high wall, on the open side, in the subtractive box or on the unreachable box.
            Assert.DoesNotContain(points, p => System.Math.Abs(p.Position.x) < 7 && System.Math.Abs(p.Position.z) > 7);
            Assert.DoesNotContain(points, p => p.Position.x < -7 && p.Position.z < -3);
            Assert.DoesNotContain(points, p => p.Position.x > 9);

            // A second bake must reuse the same data object and give the same total count, so
            // baking again does not add duplicate points.
            CoverMapData map = manager.Data;
            Bake();
            Assert.Same(map, manager.Data);
            Assert.Equal(points.Length, manager.Data.CoverCells.Sum(c => c.CoverPoints.Count));
        }

        [Fact]
        public void PointInANarrowCorridorFacesTheNearerWall()
        {
            // The strip runs from x -0.5 to 0.5 between the wall faces at x -1 and 1. A point on
            // its east edge is 0.5 from the east wall and 1.5 from the west one.
            CoverManager manager = CoverLevel("BakeCorridor", new Bounds(Vector3.zero, new Vector3(10, 2, 10)), Flat(-0.5f, 0.5f, -5, 5));
            Wall(-2, -1, -6, 6, 1.2f);
            Wall(1, 2, -6, 6, 1.2f);
            // No closeness culling, and a target a little above the walkable surface.
            manager.CoverBakeSettings.BakeCullClose = 0;
            manager.MustBeReachable = new[] { manager.transform };
            manager.transform.position = Vector3.up;
            Bake();
            CoverPointData[] east = manager.Data.CoverCells.SelectMany(c => c.CoverPoints).Where(p => p.Position.x == 0.5f && System.Math.Abs(p.Position.z) < 3).ToArray();
            Assert.NotEmpty(east);
            Assert.All(east, p => Assert.True(Vector3.Angle(p.CoverDirection, new Vector3(1, 0, 0)) < 3, "facing " + p.CoverDirection));
            // With precision 2, both values are rounded to two decimals before comparing, so the
            // arc must equal twice CoverAngle far more tightly than the 6 degree slack used
            // earlier.
            Assert.All(east, p => Assert.Equal(Vector3.Angle(p.StartCoverDirection, p.EndCoverDirection), 2 * p.CoverAngle, 2));
        }

        [Fact]
        public void CoverThatRunsToTheEndOfTheSweepCounts()
        {
            // +X, where the sweep starts, is open beside a wall to the south, and 1.5 from one to the east.
            CoverManager manager = CoverLevel("BakeSweepEnd", new Bounds(Vector3.zero, new Vector3(10, 2, 10)), Flat(-4, 4, 0, 8));
            Wall(-6, 6, -1, -0.1f, 1.2f);
            Wall(5.5f, 6.5f, 0, 8, 1.2f);
            Bake();
            // Single requires exactly one baked point at the given position, and the stub's exact
            // == means points must land on these coordinates exactly.
            Vector3 Facing(float x, float z) => manager.Data.CoverCells.SelectMany(c => c.CoverPoints).Single(p => p.Position == new Vector3(x, 0, z)).CoverDirection;
            // At (1, 0, 0) the south wall is 0.1 away, so the point faces -Z; at (4, 0, 3) the
            // east wall's face at x 5.5 is 1.5 away, so it faces +X.
            Assert.True(Vector3.Angle(Facing(1, 0), new Vector3(0, 0, -1)) < 3);
            Assert.True(Vector3.Angle(Facing(4, 3), new Vector3(1, 0, 0)) < 3);
        }

        [Fact]
        public void ArePositionsWithinDistance()
        {
            Assert.True(CoverBaker.ArePositionsWithinDistance(Vector3.zero, new Vector3(0, 0, 1.9f), 2));
            // A distance exactly equal to the limit fails by default and passes only when the
            // fourth argument is true.
            Assert.False(CoverBaker.ArePositionsWithinDistance(Vector3.zero, new Vector3(0, 0, 2), 2));
            Assert.True(CoverBaker.ArePositionsWithinDistance(Vector3.zero, new Vector3(0, 0, 2), 2, true));
        }
    }
}

/*
 * Checks the geometry helpers in MathUtilities against hand-worked values: mils and degrees,
 * projections, line and segment tests, rectangles, directions on the x-z plane, points on and
 * within circles, value normalising and a launch velocity. Vectors are compared with Near and
 * floats with Assert.Equal to a given number of decimal places.
 */
using Onward.Utilities;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MathUtilitiesTests
    {
        /// <summary>
        /// Fails, naming both vectors, when they lie 1e-3 or more apart, so small float rounding in
        /// the helpers still passes.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void MilsAndDegrees()
        {
            // 1600 mils make 90 degrees, so a full turn is 6400 mils; the two checks hold to 3 and
            // 2 decimal places.
            Assert.Equal(90f, MathUtilities.GetDegreesFromMils(1600), 3);
            Assert.Equal(1600f, MathUtilities.GetMilsFromDegrees(90), 2);
        }

        [Fact]
        public void ProjectionsOnLinesAndSegments()
        {
            // The line runs through the origin along +x, so (3, 0, 4) drops straight onto (3, 0,
            // 0), losing its 4 along z.
            Near(new Vector3(3, 0, 0), MathUtilities.ProjectPointOnLine(Vector3.zero, new Vector3(1, 0, 0), new Vector3(3, 0, 4)));
            Vector3 a = Vector3.zero, b = new Vector3(4, 0, 0);
            Near(new Vector3(2, 0, 0), MathUtilities.ProjectPointOnLineSegment(a, b, new Vector3(2, 0, 3)));
            // Points past either end clamp to that end: (-2, 0, 1) gives a and (6, 0, -1) gives b.
            Near(a, MathUtilities.ProjectPointOnLineSegment(a, b, new Vector3(-2, 0, 1)));
            Near(b, MathUtilities.ProjectPointOnLineSegment(a, b, new Vector3(6, 0, -1)));

            // The side code is 0 for a point between a and b, 1 for one before a and 2 for one
            // beyond b.
            Assert.Equal(0, MathUtilities.PointOnWhichSideOfLineSegment(a, b, new Vector3(1, 0, 0)));
            Assert.Equal(1, MathUtilities.PointOnWhichSideOfLineSegment(a, b, new Vector3(-1, 0, 0)));
            Assert.Equal(2, MathUtilities.PointOnWhichSideOfLineSegment(a, b, new Vector3(5, 0, 0)));
        }

        [Fact]
        public void ClosestPointsOnTwoLines()
        {
            // The x axis and the line through (3, 1, 0) along z are skew; their closest points are
            // (3, 0, 0) and (3, 1, 0), one unit apart in y.
            Assert.True(MathUtilities.ClosestPointsOnTwoLines(out Vector3 p1, out Vector3 p2, Vector3.zero, new Vector3(1, 0, 0), new Vector3(3, 1, 0), new Vector3(0, 0, 1)));
            Near(new Vector3(3, 0, 0), p1);
            Near(new Vector3(3, 1, 0), p2);
            // Both directions lie along x, so the lines are parallel and the call returns false.
            Assert.False(MathUtilities.ClosestPointsOnTwoLines(out _, out _, Vector3.zero, new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(2, 0, 0)));
        }

        [Fact]
        public void SegmentsAndRectangles()
        {
            Vector3 left = new Vector3(-1, 0, 0), right = new Vector3(1, 0, 0);
            Assert.True(MathUtilities.AreLineSegmentsCrossing(left, right, new Vector3(0, 0, -1), new Vector3(0, 0, 1)));
            Assert.False(MathUtilities.AreLineSegmentsCrossing(left, right, new Vector3(3, 0, -1), new Vector3(3, 0, 1)));
            // This segment runs parallel at z 1 and meets the first one nowhere.
            Assert.False(MathUtilities.AreLineSegmentsCrossing(left, right, new Vector3(-1, 0, 1), new Vector3(1, 0, 1)));

            // A 4 x 2 rectangle, corners in order around its outline.
            Vector3 a = Vector3.zero, b = new Vector3(4, 0, 0), c = new Vector3(4, 0, 2), d = new Vector3(0, 0, 2);
            // The point check takes the corners as a, c, b, d, while IsLineInRectangle below takes
            // them around the outline as a, b, c, d.
            Assert.True(MathUtilities.IsPointInRectangle(new Vector3(3, 0, 1.5f), a, c, b, d));
            Assert.False(MathUtilities.IsPointInRectangle(new Vector3(3, 0, 3), a, c, b, d));
            Assert.False(MathUtilities.IsPointInRectangle(new Vector3(5, 0, 1), a, c, b, d));
            // One end inside is enough here; the next line has both ends outside but passes
            // through the rectangle, and the last runs past it at x 5.
            Assert.True(MathUtilities.IsLineInRectangle(new Vector3(1, 0, 1), new Vector3(9, 0, 9), a, b, c, d));
            Assert.True(MathUtilities.IsLineInRectangle(new Vector3(2, 0, -1), new Vector3(2, 0, 3), a, b, c, d));
            Assert.False(MathUtilities.IsLineInRectangle(new Vector3(5, 0, -1), new Vector3(5, 0, 3), a, b, c, d));
        }

        [Fact]
        public void VectorsDirectionsAndCircles()
        {
            // A length of 4 shortened by 2 keeps the direction and leaves (0, 2, 0).
            Near(new Vector3(0, 2, 0), MathUtilities.AddVectorLength(new Vector3(0, 4, 0), -2));
            Near(new Vector3(1, 0, 0), MathUtilities.GetDirectionFromDegrees(0));
            // Angles turn from +x towards +z, so 90 degrees points along +z.
            Near(new Vector3(0, 0, 1), MathUtilities.GetDirectionFromDegrees(90));
            // Radius 2 around (1, 1, 0): 0 degrees adds (2, 0, 0) and 90 degrees adds (0, 0, 2).
            Near(new Vector3(3, 1, 0), MathUtilities.GetPointOnACircleFromDegrees(2, 0, new Vector3(1, 1, 0)));
            Near(new Vector3(1, 1, 2), MathUtilities.GetPointOnACircleFromDegrees(2, 90, new Vector3(1, 1, 0)));
            for (int i = 0; i < 20; i++)
            {
                // Each of twenty draws must land in the ring between radius 2 and 3 around the
                // centre.
                float distance = Vector3.Distance(new Vector3(5, 0, 5), MathUtilities.GetRandomPointWithinCircle(new Vector3(5, 0, 5), 2, 3));
                Assert.InRange(distance, 2f - 1e-4f, 3f + 1e-4f);
            }
            // QuickDistance gives the squared distance, 1 + 4 + 4 = 9, with no square root taken.
            Assert.Equal(9f, new Vector3(0, 0, 0).QuickDistance(new Vector3(1, 2, 2)));
        }

        [Fact]
        public void NormalizeValues()
        {
            // (15 - 10) / (20 - 10) = 0.5.
            Assert.Equal(0.5f, MathUtilities.NormalizeValues(15, 10, 20));
            Level.New("Normalize");
            // With max equal to min the result falls back to 1 and an error is added to
            // StandIn.Logs.
            Assert.Equal(1f, MathUtilities.NormalizeValues(15, 10, 10));
            Assert.Contains("[Error] Max value cannot be <= 0, defaulting to 1", StandIn.Logs);
        }

        [Fact]
        public void LaunchVelocityLandsOnTheTarget()
        {
            Vector3 start = new Vector3(1, 2, 1), target = new Vector3(-5, 0, 9);
            Vector3 velocity = MathUtilities.GetRigidBodyForceToHitPoint(start, target, 45);
            // Horizontal travel time to the target, then the height there under gravity.
            Vector3 planar = new Vector3(velocity.x, 0, velocity.z);
            // Start and target are 6 and 8 apart across x and z, so 10 apart on the ground; time
            // is 10 over the horizontal speed.
            float time = Vector3.Distance(new Vector3(start.x, 0, start.z), new Vector3(target.x, 0, target.z)) / planar.magnitude;
            Vector3 landing = start + velocity * time + Physics.gravity * (0.5f * time * time);
            Near(target, landing);
        }
    }
}

using UnityEngine;

namespace Onward.Utilities
{
    public static class MathUtilities
    {
        /// <summary>
        /// Approximately pi / 180, so multiplying degrees by this gives radians.
        /// </summary>
        private const float Degrees2Rad = 0.0174533f;
        /// <summary>
        /// Degrees per mil, which makes a full 360 degree turn equal to 6400 mils.
        /// </summary>
        private const float DegreesPerMil = 0.05625f;

        /// <summary>
        /// This function projects a point onto a line. The line is made out of linePoint and lineVec.
        /// https://forum.unity.com/threads/point-on-which-side-of-a-line.370979/
        /// </summary>
        /// <param name="linePoint"></param>
        /// <param name="lineVec"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
        {
            //Find the vector holding the point we are interested in.
            Vector3 v = point - linePoint;

            //'Project' that vector along our lines direction. 
            float d = Vector3.Dot(v, lineVec);

            //Move from our line point this distance along the direction to find what we are after.
            return linePoint + (lineVec * d);
        }

        /// <summary>
        /// Adds length to an existing vector
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Vector3 AddVectorLength(Vector3 vector, float size)
        {
            // Get the current length of the vector
            float vectorLength = Vector3.Magnitude(vector);

            // Compute the ratio
            float normalizedLength = (vectorLength + size) / vectorLength;

            // Scales by (length + size) / length; for example, a length 4 vector with size -2
            // becomes length 2. A zero vector gives NaN components, and a size below -length flips
            // the direction.
            return vector * normalizedLength;
        }

        /// <summary>
        /// This function projects a point onto the line segment made by linePoint1 and linePoint2.
        /// If the projection falls outside of the segment, the nearest end point of the segment is returned.
        /// https://forum.unity.com/threads/aligning-a-vector3-onto-a-mesh-while-rotating.1125929/
        /// </summary>
        public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
        {
            // If both end points are equal, the direction is zero and the result is linePoint1.
            Vector3 vector = linePoint2 - linePoint1;

            // The direction is normalized because ProjectPointOnLine moves by the dot product
            // times lineVec. With lineVec (2,0,0) and a point at (1,0,0) from the origin, it would
            // land at (4,0,0).
            Vector3 projectedPoint = ProjectPointOnLine(linePoint1, vector.normalized, point);

            // projectedPoint is on the line, as the side test requires, so only its position along
            // the segment decides the result.
            int side = PointOnWhichSideOfLineSegment(linePoint1, linePoint2, projectedPoint);

            if (side == 0)
            {
                return projectedPoint;
            }
            else if (side == 1)
            {
                return linePoint1;
            }
            else if (side == 2)
            {
                return linePoint2;
            }

            // Not reached, since the side test only returns 0, 1 or 2.
            return Vector3.zero;
        }

        /// <summary>
        ///  This function finds out on which side of a line segment the point is.
        /// The point is assumed to be on a line created by linePoint1 and linePoint2. If the point is not on 
        /// the line segment, project it on the line using ProjectPointOnLine() first.
        /// Returns 0 if point is on the line segment.
        /// Returns 1 if point is outside of the line segment and located on the side of linePoint1.
        /// Returns 2 if point is outside of the line segment and located on the side of linePoint2.
        /// https://forum.unity.com/threads/aligning-a-vector3-onto-a-mesh-while-rotating.1125929/
        /// </summary>
        /// <param name="linePoint1"></param>
        /// <param name="linePoint2"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static int PointOnWhichSideOfLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
        {
            Vector3 lineVec = linePoint2 - linePoint1;
            Vector3 pointVec = point - linePoint1;

            // A positive dot means the point lies from linePoint1 towards linePoint2. A dot of
            // exactly zero, including the point equal to linePoint1, counts as side 1.
            float dot = Vector3.Dot(pointVec, lineVec);

            //point is on side of linePoint2, compare distance with magnitude.
            if (dot > 0)
            {
                // Comparing lengths is enough only because the point is assumed to be on the line.
                if (pointVec.magnitude <= lineVec.magnitude)
                {
                    return 0;
                }
                else
                {
                    return 2;
                }
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Two non-parallel lines which may or may not touch each other have a point on each line which are closest
        /// to each other. This function finds those two points. If the lines are not parallel, the function 
        /// outputs true, otherwise false.
        /// </summary>
        /// <param name="closestPointLine1"></param>
        /// <param name="closestPointLine2"></param>
        /// <param name="linePoint1"></param>
        /// <param name="lineVec1"></param>
        /// <param name="linePoint2"></param>
        /// <param name="lineVec2"></param>
        /// <returns></returns>
        public static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
        {
            // Parallel lines leave both outputs at zero.
            closestPointLine1 = Vector3.zero;
            closestPointLine2 = Vector3.zero;

            float a = Vector3.Dot(lineVec1, lineVec1);
            float b = Vector3.Dot(lineVec1, lineVec2);
            float e = Vector3.Dot(lineVec2, lineVec2);

            // Zero when the directions are parallel or either one is zero. Only an exact zero is
            // rejected, so nearly parallel lines give very large s and t.
            float d = a * e - b * b;

            //lines are not parallel
            if (d != 0.0f)
            {
                Vector3 r = linePoint1 - linePoint2;
                float c = Vector3.Dot(lineVec1, r);
                float f = Vector3.Dot(lineVec2, r);

                // For example, a line along +X through the origin and a line along +Z through
                // (3,1,0) give s = 3 and t = 0, so the points are (3,0,0) and (3,1,0).
                float s = (b * f - c * e) / d;
                float t = (a * f - c * b) / d;

                closestPointLine1 = linePoint1 + lineVec1 * s;
                closestPointLine2 = linePoint2 + lineVec2 * t;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Whether a line segment has an end point inside the rectangle or crosses one of its edges
        /// </summary>
        public static bool IsLineInRectangle(Vector3 linePoint1, Vector3 linePoint2, Vector3 rectA, Vector3 rectB, Vector3 rectC, Vector3 rectD)
        {
            bool isLinePointTwoInRect = false;
            // IsPointInRectangle takes its corners in A, C, B, D order, hence the swapped
            // arguments.
            bool isLinePointOneInRect = IsPointInRectangle(linePoint1, rectA, rectC, rectB, rectD);
            
            // The second end point is only tested when the first is outside.
            if (!isLinePointOneInRect)
            {
               isLinePointTwoInRect = IsPointInRectangle(linePoint2, rectA, rectC, rectB, rectD);
            }
            
            // if neither line point is in rect, check if the segment intersects or not
            if (!isLinePointOneInRect && !isLinePointTwoInRect)
            {
                // Corners are taken in order around the outline, so A-B, B-C, C-D and D-A are the
                // four edges.
                bool isBelowLine = AreLineSegmentsCrossing(linePoint1, linePoint2, rectA, rectB);
                bool isRightLine = AreLineSegmentsCrossing(linePoint1, linePoint2, rectB, rectC);
                bool isAboveLine = AreLineSegmentsCrossing(linePoint1, linePoint2, rectC, rectD);
                bool isLeftLine = AreLineSegmentsCrossing(linePoint1, linePoint2, rectD, rectA);
                
                if (isBelowLine || isRightLine || isAboveLine || isLeftLine)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// Whether a point is inside a rectangle
        /// </summary>
        public static bool IsPointInRectangle(Vector3 point, Vector3 rectA, Vector3 rectC, Vector3 rectB, Vector3 rectD)
        {
            // The centre is the midpoint of diagonal A-C, found by shortening it by half its
            // length. For example, A (0,0,0) and C (4,0,2) give (2,0,1).
            Vector3 adjustedCenterPosition = rectC - rectA;
            float distanceToAdjustBy = -(adjustedCenterPosition.magnitude / 2.0f);
            
            // Potential ERROR: adjusted center will fail if rect is skewed (not a rectangle)
            adjustedCenterPosition = AddVectorLength(adjustedCenterPosition, distanceToAdjustBy);
            Vector3 trueCenter = rectA + adjustedCenterPosition;
            
            // ITS NOT A RECTANGLE, the angles are not 90 degrees
            Vector3 widthVector = rectB - rectA;
            float halfWidth = widthVector.magnitude / 2;
            
            // IF YOU DIVIDE THE CENTER IT WILL NOT BE THE CENTER IF THE RECT IS SKEWED
            Vector3 heightVector = rectD - rectA;
            float halfHeight = heightVector.magnitude / 2;
            
            // This is the offset from the centre line along the width, meaning how far the point
            // is in the height direction, so it is checked against halfHeight.
            adjustedCenterPosition = ProjectPointOnLine(trueCenter, widthVector.normalized, point) - point;
            float magnitudeFromWidthCenterToPoint = adjustedCenterPosition.magnitude;
            
            adjustedCenterPosition = ProjectPointOnLine(trueCenter, heightVector.normalized, point) - point;
            
            // Each offset is compared with the half extent in its own direction, and points on the
            // border count as inside.
            if (adjustedCenterPosition.magnitude <= halfWidth && magnitudeFromWidthCenterToPoint <= halfHeight)
            {
                return true;     
            }
            
            return false;
        }

        /// <summary>
        /// Segments cross when the closest points of their infinite lines each fall within their
        /// own segment. Parallel or zero-length segments never count. The gap between those points
        /// is not checked, so segments at different heights that overlap in plan also count.
        /// </summary>
        public static bool AreLineSegmentsCrossing(Vector3 pointA1, Vector3 pointA2, Vector3 pointB1, Vector3 pointB2)
        {
            Vector3 closestPointA;
            Vector3 closestPointB;

            int sideA;
            int sideB;

            Vector3 lineVecA = pointA2 - pointA1;
            Vector3 lineVecB = pointB2 - pointB1;

            bool valid = ClosestPointsOnTwoLines(out closestPointA, out closestPointB, pointA1, lineVecA.normalized, pointB1, lineVecB.normalized);

            if (valid == true)
            {
                sideA = PointOnWhichSideOfLineSegment(pointA1, pointA2, closestPointA);
                sideB = PointOnWhichSideOfLineSegment(pointB1, pointB2, closestPointB);

                if (sideA == 0 && sideB == 0)
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }
        
        public static Vector3 GetDirectionFromDegrees(float degrees)
        {
            float radiansFromDegrees = Degrees2Rad * degrees;
            // Lies on the XZ plane: 0 degrees points along +X and 90 degrees along +Z.
            return new Vector3(1f * Mathf.Cos(radiansFromDegrees), 0f, 1f * Mathf.Sin(radiansFromDegrees)).normalized;
        }

        public static Vector3 GetPointOnACircleFromDegrees(float radius, float degrees, Vector3 center)
        {
            float radiansFromDegrees = Degrees2Rad * degrees;
            return GetPointOnCircle(radius, radiansFromDegrees, center);
        }

        public static Vector3 GetPointOnCircle(float radius, float radians, Vector3 center)
        {
            // The circle lies in the XZ plane at the centre's height, with 0 radians on +X.
            var pointOnCircle = new Vector3(radius * Mathf.Cos(radians), 0.0f, radius * Mathf.Sin(radians));
            pointOnCircle += center;

            return pointOnCircle;
        }
        
        public static Vector3 GetRandomPointWithinCircle(Vector3 center, float minDistance, float maxDistance)
        {
            // Roughly 2 pi, so any direction around the circle.
            float circumference = UnityEngine.Random.Range(0f, 6.28319f);
            // The radius is picked uniformly, so points cluster towards the centre rather than
            // being spread evenly by area.
            return GetPointOnCircle(UnityEngine.Random.Range(minDistance, maxDistance), circumference, center);
        }

        public static float NormalizeValues(float dataValue, float min, float max)
        {
            float clampedValue = Mathf.Clamp(dataValue, min, max);
            
            // An empty or inverted range logs an error and returns 1.
            if (max - min <= 0)
            {
                Debug.LogError("Max value cannot be <= 0, defaulting to 1");
                return 1f;
            }
            
            // Maps min to 0 and max to 1; for example, 15 in the range 10 to 20 gives 0.5.
            return (clampedValue - min) / (max - min);
        }

        /// <summary>
        /// Returns the launch velocity, with no drag, for a shot at angle degrees above horizontal
        /// to land on targetPosition.
        /// </summary>
        public static Vector3 GetRigidBodyForceToHitPoint(Vector3 startPosition, Vector3 targetPosition, float angle)
        {
            // Only the magnitude is used, so gravity is assumed to point straight down.
            float gravity = Physics.gravity.magnitude;
            angle *= Mathf.Deg2Rad;

            // Selected target position
            Vector3 planarTarget = new Vector3(targetPosition.x, 0f, targetPosition.z);
            Vector3 planarPosition = new Vector3(startPosition.x, 0f, startPosition.z);

            // the distance of the target from the start
            float distance = Vector3.Distance(planarTarget, planarPosition);
            // the height difference from the start to the target
            float yOffset = startPosition.y - targetPosition.y;

            // For example, gravity 9.81, a distance of 10, 45 degrees and equal heights give about
            // 9.9. If distance * tan(angle) + yOffset is not positive, the result is NaN or
            // infinite.
            float initialVelocity =
                1 / Mathf.Cos(angle) *
                Mathf.Sqrt(0.5f * gravity * Mathf.Pow(distance, 2) / (distance * Mathf.Tan(angle) + yOffset));

            // Launch velocity along the forward axis
            Vector3 velocity = new Vector3(0f, initialVelocity * Mathf.Sin(angle), initialVelocity * Mathf.Cos(angle));

            // Rotate our velocity to match the direction between the two objects
            float angleBetweenObjects = Vector3.SignedAngle(Vector3.forward, planarTarget - planarPosition, Vector3.up);
            // The velocity was built along +Z, so it is turned about +Y by the plan angle from +Z
            // to the target.
            Vector3 finalVelocity = Quaternion.AngleAxis(angleBetweenObjects, Vector3.up) * velocity;
            return finalVelocity;
        }
        
        /// <summary>
        /// A method for quickly checking if something may be within a certain distance without performing the
        /// expensive square root. Returns the squared distance between the two points.
        /// </summary>
        /// <param name="pointOne"></param>
        /// <param name="pointTwo"></param>
        /// <returns></returns>
        public static float QuickDistance(this Vector3 pointOne, Vector3 pointTwo)
        {
            // For example, from (0,0,0) to (1,2,2) gives 9, so compare it against a squared
            // threshold.
            float squaredDistance = Mathf.Pow(pointTwo.x - pointOne.x, 2) +
                                    Mathf.Pow(pointTwo.y - pointOne.y, 2) +
                                    Mathf.Pow(pointTwo.z - pointOne.z, 2);

            return squaredDistance;
        }
        
        public static float GetDegreesFromMils(float mils)
        {
            // For example, 1600 mils gives 90 degrees.
            return mils * DegreesPerMil;
        }

        public static float GetMilsFromDegrees(float degrees)
        {
            return degrees / DegreesPerMil;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Cover
{
    /// <summary>
    /// Wraps one baked cell and tracks which of its cover points are taken.
    /// </summary>
    public class CoverCell
    {
        private CoverCellData data;

        private Dictionary<CoverPointData, bool> coverPoints;

        public CoverCell(CoverCellData cellData)
        {
            data = cellData;

            coverPoints = new Dictionary<CoverPointData, bool>();
            for (int i = 0, c = data.CoverPoints.Count; i < c; i++)
            {
                // Every point starts free; a point listed twice in the data makes Add throw.
                coverPoints.Add(data.CoverPoints[i], false);
            }
        }

        public void SetCoverPointOccupation(CoverPointData coverPoint, bool occupied)
        {
            // The point must belong to this cell; points from elsewhere are added as new keys but
            // never read by the search.
            coverPoints[coverPoint] = occupied;
        }

        /// <summary>
        /// Get a cover point rated by the best position
        /// </summary>
        /// <param name="currentPosition"></param>
        /// <param name="requiredCoverFromPosition"></param>
        /// <param name="coverPoint"></param>
        /// <param name="lineOfSightWanted"></param>
        /// <param name="forwardOnly"></param>
        /// <param name="maxDistance"></param>
        /// <returns></returns>
        public float GetBestCover(Vector3 currentPosition, Vector3 requiredCoverFromPosition, out CoverPointData coverPoint,
            bool lineOfSightWanted, bool forwardOnly, float maxDistance = -1f)
        {
            // Starting at 0 means a point scoring 0 or less is never picked, so anything 50 or
            // more units away is ignored.
            float bestScore = 0f;
            coverPoint = null;

            // The direction is flattened so the cover angle check works on the ground plane.
            Vector3 directionOfCoverNeeded = requiredCoverFromPosition - currentPosition;
            directionOfCoverNeeded.y = 0f;

            float score = 0f;
            CoverPointData currentCoverPoint;
            bool hasLineOfSight = false;
            
            for (int i = 0, c = data.CoverPoints.Count; i < c; i++)
            {
                currentCoverPoint = data.CoverPoints[i];

                if (coverPoints[currentCoverPoint])
                {
                    continue; // skip points that are occupied
                }

                if (!DoesProvideCover(currentCoverPoint, currentPosition, directionOfCoverNeeded))
                {
                    continue; // skip if not in cover
                }

                if (forwardOnly && Vector3.Angle(directionOfCoverNeeded, currentCoverPoint.Position - currentPosition) > GlobalAIValues.Instance.ForwardCoverAngle)
                {
                    continue; // skip if we can't find forward cover
                }

                // -1 is the "no limit" marker.
                if (maxDistance != -1f && Vector3.Distance(currentPosition, currentCoverPoint.Position) > maxDistance)
                {
                    continue; // skip if too far away
                }

                // The line of sight test uses the attacker's position, lifted 2 units.
                hasLineOfSight = CanSeeTarget(currentCoverPoint, requiredCoverFromPosition);

                if (lineOfSightWanted != hasLineOfSight)
                {
                    continue; // skip depending if we want cover with visibility on the attacker
                }
                
                score = 100f;

                // Closer is better: 100 minus twice the distance, e.g. 12 units away scores 76.
                score -= Vector3.Distance(currentPosition, currentCoverPoint.Position) * 2f;
                
                if (score > bestScore)
                {
                    coverPoint = currentCoverPoint;
                    bestScore = score;
                }
            }

            return bestScore;
        }

        private bool DoesProvideCover(CoverPointData coverPoint, Vector3 currentPosition, Vector3 directionOfCoverNeeded)
        {
            // A point counts as cover when the attacker's direction lies within CoverAngle degrees
            // of the point's facing.
            return Vector3.Angle(coverPoint.CoverDirection, directionOfCoverNeeded) < coverPoint.CoverAngle;
        }

        private bool CanSeeTarget(CoverPointData coverPoint, Vector3 targetPosition)
        {
            // Both ends are raised 2 units so low ground geometry does not block the check; any
            // hit on the visibility layer means no sight.
            return !Physics.Linecast(coverPoint.Position + Vector3.up * 2f, targetPosition + Vector3.up * 2f, 
                GlobalAIValues.Instance.VisibilityCheckLayer);
        }
    }
}

/*
 * Holds per-node path values whose Score adds distance, twice the step count and 1000 when not
 * hidden; distance 10 with 3 steps gives 16 hidden and 1016 visible.
 */
using UnityEngine;

namespace Onward.AI.Navigation
{
    public class NodePathValues
    {
        public float DistanceFromEnd;
        public int StepsFromStart;
        public bool hidden = true;

        public float Score
        {
            get { return DistanceFromEnd + StepsFromStart * 2 + (!hidden ? 1000 : 0); }
        }

        public NodePathValues(float distanceFromEnd, int stepsFromStart, bool hidden)
        {
            DistanceFromEnd = distanceFromEnd;
            StepsFromStart = stepsFromStart;
            this.hidden = hidden;
        }
    }
}

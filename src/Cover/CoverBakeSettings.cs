/*
 * Editor-creatable asset holding the grid, sampling and raycast tuning values that the cover bake
 * reads; it has no logic of its own.
 */
using UnityEngine;

namespace Onward.AI.Cover
{
    [CreateAssetMenu(fileName = "CoverBakeSettings", menuName = "Onward/AI Cover Bake Settings", order = 1)]
    public class CoverBakeSettings : ScriptableObject
    {
        public LayerMask SafeMask;

        [Header("Size of the cells for the cover manager")]
        public float CellSize = 10f;

        /// <summary>
        /// Spacing between probes on each axis; CellSize 10 and interval 2 give (int)(10/2) = 5
        /// probes per axis, 125 per cell.
        /// </summary>
        public float BakeInterval = 2f;

        /// <summary>
        /// Minimum spacing between kept samples; zero or less skips closeness culling.
        /// </summary>
        public float BakeCullClose = .2f;

        public float EdgeNormalShift = .25f;

        [Header("Each cover node must be covered by this radial amount (prevents thin trees/street signs from being used as cover)")]
        [Range(0, 1)]
        public float RequiredPercentageOfCover = 0.15f;

        [Space]
        public bool DoEdgeSnap = true;

        public bool CullForUsefulCover = true;

        public bool CullFBLR = true;

        public bool SpawnNodes = true;

        public float CrouchCoverHeight = 0.5f;
        public float StandingCoverHeight = 1.5f;
        public float CrouchShootingHeight = 0.75f;
        public float StandingShootingHeight = 1.65f;

        /// <summary>
        /// Degrees per ray step: 360 / 5 gives 72 steps, and an arc's size is its step count times
        /// this, compared against MinCoverArcSize.
        /// </summary>
        public float CoverArcInterval = 5f;
        public float CoverArcCheckDistance = 2f;
        public float ShootingArcCheckDistance = 2f;

        [Range(0, 360f)]
        public float MinCoverArcSize = 45f;
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Cover
{
    public class CoverMapData : ScriptableObject
    {

        /// <summary>
        /// Holds only cells that kept at least one cover point.
        /// </summary>
        public List<CoverCellData> CoverCells = new List<CoverCellData>();

        /// <summary>
        /// The position of the start of the grid cell data
        /// </summary>
        public Vector3 StartCellPosition;
        /// <summary>
        /// The remainder position for the cell data to be offset by
        /// </summary>
        public Vector3 CellOffsetRemainder;
        /// <summary>
        /// Equals the bake CellSize; StartCellPosition is the first generated cell.
        /// </summary>
        public float CellInterval;
    }
}

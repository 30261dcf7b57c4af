/*
 * Serializable grid cell holding its position and the cover points baked inside it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Cover
{
    [System.Serializable]
    public class CoverCellData
    {
        public Vector3 CellPosition;
     

        public List<CoverPointData> CoverPoints = new List<CoverPointData>();
    }
}

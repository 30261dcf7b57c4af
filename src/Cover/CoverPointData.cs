using UnityEngine;

namespace Onward.AI.Cover
{
    /// <summary>
    /// Baked points always get Crouching as CoverType; ShootType is Standing or Crouching.
    /// </summary>
    public enum CoverType
    {
        Standing,
        Crouching,
        Prone,
        None
    }

    [System.Serializable]
    public class CoverPointData
    {

        public Vector3 Position;
        public Vector3 CellPosition;

        /// <summary>
        /// Cover status of this point
        /// </summary>
        public CoverType CoverType; 
        public CoverType ShootType; // Height to shoot from
        public Vector3 CoverDirection; // Direction the cover object is facing
        /// <summary>
        /// Half the widest covered arc in degrees; CoverDirection points at its middle.
        /// </summary>
        public float CoverAngle; // Angle of cover
        public Vector3 StartCoverDirection; // Start Position of the arc of cover
        public Vector3 EndCoverDirection; // End Position of the arc of cover
    }
}

/*
 * Plain serializable classes that mirror the baked cover map as version-1 JSON. An outer CoverJson
 * holds a version number and the inner map serialized as a string, and the map holds cells, each
 * with its cover points. Vectors are stored as separate X, Y and Z floats through VectorJson.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Cover
{
	[System.Serializable]
	public class CoverJson
	{
		public int Version;
		public string Data;
	}

	[System.Serializable]
	public class CoverMapDataJsonV1
	{
		public VectorJson StartCellPos;
		public VectorJson CellOffsetRemainder;
		public float CellInterval;
		public List<CoverCellDataJsonV1> CoverCells = new List<CoverCellDataJsonV1>();
	}
	
	[System.Serializable]
	public class CoverCellDataJsonV1
	{
		public VectorJson CellPosition;
		public List<CoverNodeDataJsonV1> CoverPoints = new List<CoverNodeDataJsonV1>();
	}
	
	[System.Serializable]
	public class CoverNodeDataJsonV1
	{
		public VectorJson Position;
		public VectorJson CellPosition;
		/// <summary>
		/// Enum values are stored as their integer value.
		/// </summary>
		public int CoverType;
		public int ShootType;
		public VectorJson CoverDirection;
		public float CoverAngle;
		public VectorJson StartCoverDirection;
		public VectorJson EndCoverDirection;
	}
	
	[System.Serializable]
	public class VectorJson
	{
		public float X;
		public float Y;
		public float Z;

		public VectorJson(Vector3 vector)
		{
			X = vector.x;
			Y = vector.y;
			Z = vector.z;
		}

		public Vector3 GetVector3()
		{
			return new Vector3(X,Y,Z);
		}
	}
}

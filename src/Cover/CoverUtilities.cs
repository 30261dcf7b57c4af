/*
 * Converts a CoverMapData asset to and from a two-layer JSON string. Saving copies every cell and
 * cover point into the version-1 classes, serializes them, then wraps that text with the current
 * version number in a CoverJson. Loading reads the wrapper first and chooses a reader by version.
 * Only version 1 has a reader, so the version constant and the reader branch must change together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Onward.AI.Cover
{
    public class CoverUtilities
    {
        /// <summary>
        /// Written into every saved file, while loading compares against the literal version
        /// number, not this value.
        /// </summary>
        public static int CurrentDataVersion = 1;
        
        public static string ConvertScriptableObjectToJson(CoverMapData coverMapData)
        {
            CoverMapDataJsonV1 dataJsonV1 = new CoverMapDataJsonV1()
            {
                StartCellPos = new VectorJson(coverMapData.StartCellPosition),
                CellOffsetRemainder = new VectorJson(coverMapData.CellOffsetRemainder),
                CellInterval = coverMapData.CellInterval
            };

            for (int i = 0, c = coverMapData.CoverCells.Count; i < c; i++)
            {
                CoverCellData cell = coverMapData.CoverCells[i];
                List<CoverNodeDataJsonV1> coverPoints = new List<CoverNodeDataJsonV1>();

                for (int j = 0, cCell = cell.CoverPoints.Count; j < cCell; j++)
                {
                    CoverPointData cover = cell.CoverPoints[j];
                    // Enums are cast to int so the stored value is the underlying number, and the
                    // reader casts back, so renumbering the enum changes what old files load as.
                    coverPoints.Add(new CoverNodeDataJsonV1()
                    {
                        Position = new VectorJson(cover.Position),
                        CellPosition = new VectorJson(cover.CellPosition),
                        CoverType = (int) cover.CoverType,
                        ShootType = (int) cover.ShootType,
                        CoverDirection = new VectorJson(cover.CoverDirection),
                        CoverAngle = cover.CoverAngle,
                        StartCoverDirection = new VectorJson(cover.StartCoverDirection),
                        EndCoverDirection = new VectorJson(cover.EndCoverDirection)
                    });
                }

                CoverCellDataJsonV1 jsonCell = new CoverCellDataJsonV1()
                {
                    CellPosition = new VectorJson(cell.CellPosition),
                    CoverPoints = coverPoints
                };

                dataJsonV1.CoverCells.Add(jsonCell);
            }

            // The map is serialized on its own and stored as a string field, so the outer object
            // can be read for its version without knowing the map's layout; the result is a
            // Version of 1 with Data holding the escaped inner JSON.
            return JsonUtility.ToJson(new CoverJson()
            {
                Version = CurrentDataVersion,
                Data = JsonUtility.ToJson(dataJsonV1)
            });
        }

        public static CoverMapData ConvertCoverMapJsonToScriptableObject(string json)
        {
            CoverMapData mapData = null;

            CoverJson versionData = JsonUtility.FromJson<CoverJson>(json);

            // An unknown version is logged and the method returns null, so callers must check the
            // result.
            if (versionData.Version == 1)
            {
                mapData = ConvertCoverMapDataFromDataV1(versionData.Data);
            }
            else
            {
                Debug.LogError("Could not deserialize cover data version: " + versionData.Version);
            }

            return mapData;
        }

        private static CoverMapData ConvertCoverMapDataFromDataV1(string json)
        {
            // A new ScriptableObject instance is created in memory; it is not saved as an asset
            // here.
            CoverMapData mapData = ScriptableObject.CreateInstance<CoverMapData>();

            CoverMapDataJsonV1 mapDataJsonV1 = JsonUtility.FromJson<CoverMapDataJsonV1>(json);

            // Origin, interval and offset are restored as saved; CoverManager uses interval and
            // offset to snap positions to cell keys, so they must match the stored cell positions
            // exactly.
            mapData.StartCellPosition = mapDataJsonV1.StartCellPos.GetVector3();
            mapData.CellInterval = mapDataJsonV1.CellInterval;
            mapData.CellOffsetRemainder = mapDataJsonV1.CellOffsetRemainder.GetVector3();
            
            for (int i = 0, c = mapDataJsonV1.CoverCells.Count; i < c; i++)
            {
                CoverCellDataJsonV1 cellDataJson = mapDataJsonV1.CoverCells[i];
                List<CoverPointData> coverPointsData = new List<CoverPointData>();

                for (int j = 0, cCP = cellDataJson.CoverPoints.Count; j < cCP; j++)
                {
                    CoverNodeDataJsonV1 coverNodeData = cellDataJson.CoverPoints[j];
                    
                    coverPointsData.Add(new CoverPointData()
                    {
                        Position = coverNodeData.Position.GetVector3(),
                        CellPosition = coverNodeData.CellPosition.GetVector3(),
                        CoverType = (CoverType) coverNodeData.CoverType,
                        ShootType = (CoverType) coverNodeData.ShootType,
                        CoverDirection = coverNodeData.CoverDirection.GetVector3(),
                        CoverAngle = coverNodeData.CoverAngle,
                        StartCoverDirection = coverNodeData.StartCoverDirection.GetVector3(),
                        EndCoverDirection = coverNodeData.EndCoverDirection.GetVector3()
                    });
                }

                CoverCellData cell = new CoverCellData()
                {
                    CellPosition = cellDataJson.CellPosition.GetVector3(),
                    CoverPoints = coverPointsData
                };
            
                mapData.CoverCells.Add(cell);
            }

            return mapData;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.Tools.Tilemaps
{
    /// <summary>
    /// Walks of a tilemap's cells by the tiles they hold.
    /// </summary>
    public static class TilemapExtensions
    {
        /// <summary>
        /// A tile and the cell that holds it.
        /// </summary>
        public readonly struct TilePosition<T> where T : TileBase
        {
            public readonly T tile;
            public readonly Vector3Int cell;

            public TilePosition(T tile, Vector3Int cell)
            {
                this.tile = tile;
                this.cell = cell;
            }
        }

        /// <summary>
        /// Every cell of the tilemap's bounds that holds a tile of type T.
        /// </summary>
        public static IEnumerable<TilePosition<T>> EnumerateTilePositions<T>(this Tilemap tilemap) where T : TileBase
        {
            foreach (Vector3Int cell in tilemap.cellBounds.allPositionsWithin)
            {
                if (tilemap.GetTile(cell) is T tile)
                {
                    yield return new TilePosition<T>(tile, cell);
                }
            }
        }

        public static TilePosition<T> GetTilePosition<T>(this Tilemap tilemap, T tile, Vector3Int cell) where T : TileBase
        {
            return new TilePosition<T>(tile, cell);
        }
    }
}

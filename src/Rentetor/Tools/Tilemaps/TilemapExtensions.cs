using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.Tools.Tilemaps
{
    /// <summary>
    /// Walks of a tilemap's cells by the tiles they hold, and reads and tints of single cells.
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

        /// <summary>
        /// The cell's tile, or null for a missing (null or destroyed) tilemap.
        /// </summary>
        public static TileBase SafeGetTile(this Tilemap tilemap, Vector3Int cell)
        {
            return tilemap == null ? null : tilemap.GetTile(cell);
        }

        /// <summary>
        /// Fades the cell's tint from its current colour to the target over the duration (game
        /// time).
        /// </summary>
        public static IEnumerator Lerp(this Tilemap tilemap, Vector3Int cell, Color target, float duration)
        {
            Color start = tilemap.GetColor(cell);
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                tilemap.SetColor(cell, Color.Lerp(start, target, elapsed / duration));
                yield return null;
            }
            tilemap.SetColor(cell, target);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Base of the map's tiles. A cell of a tile can be given a sprite or a looping animation that
    /// replaces the tile's own sprite there until cleared (a prop playing an animation, a broken
    /// state...). The overrides are kept per tile and cell for every tile at once, so
    /// ClearAnimOverrides drops them all when a map is cleared.
    /// </summary>
    public class MsTileBase : Tile
    {
        /// <summary>
        /// Frames per second of the looping animations.
        /// </summary>
        private const float AnimationFrameRate = 12f;

        private static readonly Dictionary<(MsTileBase, Vector3Int), Sprite> SpriteOverrides = new Dictionary<(MsTileBase, Vector3Int), Sprite>();
        private static readonly Dictionary<(MsTileBase, Vector3Int), Sprite[]> AnimationOverrides = new Dictionary<(MsTileBase, Vector3Int), Sprite[]>();

        public static void ClearAnimOverrides()
        {
            SpriteOverrides.Clear();
            AnimationOverrides.Clear();
        }

        /// <summary>
        /// Shows sprite in the cell instead of the tile's sprite or animation; the tilemap shows it
        /// once the cell is refreshed.
        /// </summary>
        public void SetSprite(Vector3Int cell, Sprite sprite)
        {
            SpriteOverrides[(this, cell)] = sprite;
        }

        /// <summary>
        /// Drops the sprite set with SetSprite; an animation set on the cell shows again.
        /// </summary>
        public void ClearOverride(Vector3Int cell)
        {
            SpriteOverrides.Remove((this, cell));
        }

        /// <summary>
        /// Loops the frames in the cell instead of the tile's sprite.
        /// </summary>
        public void SetAnimation(Vector3Int cell, Sprite[] frames)
        {
            AnimationOverrides[(this, cell)] = frames;
        }

        public void ClearAnimation(Vector3Int cell)
        {
            AnimationOverrides.Remove((this, cell));
        }

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            base.GetTileData(position, tilemap, ref tileData);

            if (SpriteOverrides.TryGetValue((this, position), out var sprite))
            {
                tileData.sprite = sprite;
            }
            else if (AnimationOverrides.TryGetValue((this, position), out var frames) && frames.Length > 0)
            {
                int frame = Mathf.FloorToInt(Time.time * AnimationFrameRate) % frames.Length;
                tileData.sprite = frames[frame];
            }
        }
    }
}

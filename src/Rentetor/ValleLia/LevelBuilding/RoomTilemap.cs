using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// One layer of a room, on the object of its tilemap: the elevation its tiles stand on, and
    /// whether it is cosmetic (drawn only: no nodes, no props) or excluded from navigation (its
    /// nodes start deactivated).
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/RoomTilemap")]
    [RequireComponent(typeof(Tilemap))]
    public class RoomTilemap : MonoBehaviour
    {
        [SerializeField] private int _elevation;
        [SerializeField] private bool _cosmetic;
        [SerializeField] private bool _excludeNav;

        private Tilemap _tilemap;

        public Tilemap Tilemap => _tilemap != null ? _tilemap : _tilemap = GetComponent<Tilemap>();

        /// <summary>
        /// Elevation steps above the ground of the nodes this layer's tiles make.
        /// </summary>
        public int Elevation => _elevation;

        public bool IsCosmetic => _cosmetic;

        public bool ExcludeNav => _excludeNav;

        /// <summary>
        /// Tells the tilemap its tiles changed: every cell takes its tile's data again.
        /// </summary>
        public void CallOnChange()
        {
            Tilemap.RefreshAllTiles();
        }

        /// <summary>
        /// The cell of this layer over the ground position: the position raised by the layer's
        /// elevation (0.25 a step), an odd elevation lowered by half a cell so it lands on a whole
        /// cell, as nodes round their elevated position.
        /// </summary>
        public Vector3Int GetCell(Vector3 groundPosition)
        {
            Vector3 elevated = groundPosition + Vector3.up * (0.25f * _elevation);
            if (_elevation % 2 == 1)
            {
                elevated -= Vector3.up * (Tilemap.cellSize.y / 2f);
            }

            return Tilemap.WorldToCell(elevated);
        }
    }
}

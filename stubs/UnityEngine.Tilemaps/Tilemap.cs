// Stand-in for UnityEngine.Tilemaps.Tilemap: a grid of cells holding tiles, laid out by the Grid it sits under (its own
// object or a parent). The cells are real: each holds its tile and what the tile gave it (sprite, colour, transform,
// flags), which SetTile and RefreshTile ask the tile for; setting a tile outside cellBounds grows them and
// CompressBounds shrinks them to the tiles present. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public sealed class Tilemap : GridLayout, ISerializationCallbackReceiver
    {
        /// <summary>Where in a cell (as fractions of the cell) a tile is anchored: the cell centre.</summary>
        [SerializeField] private Vector3 m_TileAnchor = new Vector3(0.5f, 0.5f, 0f);
        [SerializeField] private Vector3Int m_Origin;
        [SerializeField] private Vector3Int m_Size;
        [SerializeField] private List<Cell> m_Cells = new List<Cell>();

        private readonly Dictionary<Vector3Int, Cell> _cells = new Dictionary<Vector3Int, Cell>();
        private ITilemap _view;

        /// <summary>The Grid this tilemap is laid out by: the nearest one on its own object or a parent, active or not.</summary>
        public Grid layoutGrid
        {
            get
            {
                for (var t = transform; t is not null; t = t.parent)
                {
                    var grid = t.gameObject.GetComponent<Grid>();
                    if (grid is not null)
                    {
                        return grid;
                    }
                }
                return null;
            }
        }

        internal override Vector3 LayoutCellSize => layoutGrid?.cellSize ?? Vector3.one;

        internal override CellLayout LayoutCellLayout => layoutGrid?.cellLayout ?? CellLayout.Rectangle;

        /// <summary>The box of cells the tilemap spans.</summary>
        public BoundsInt cellBounds => new BoundsInt(m_Origin, m_Size);

        private ITilemap View => _view ??= new ITilemap(this);

        public TileBase GetTile(Vector3Int position) => _cells.TryGetValue(position, out var cell) ? cell.tile : null;

        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;

        public bool HasTile(Vector3Int position) => _cells.ContainsKey(position);

        /// <summary>Puts tile in the cell, which takes the tile's data; a null tile empties the cell.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile is null)
            {
                _cells.Remove(position);
                return;
            }
            var cell = new Cell { position = position, tile = tile };
            var data = GetTileData(cell);
            cell.sprite = data.sprite;
            cell.color = data.color;
            cell.transform = data.transform;
            cell.flags = data.flags;
            _cells[position] = cell;
            Encapsulate(position);
        }

        public Sprite GetSprite(Vector3Int position) => _cells.TryGetValue(position, out var cell) ? cell.sprite : null;

        public Color GetColor(Vector3Int position) => _cells.TryGetValue(position, out var cell) ? cell.color : Color.white;

        /// <summary>Tints the cell's tile, unless the cell's colour is locked (TileFlags.LockColor).</summary>
        public void SetColor(Vector3Int position, Color color)
        {
            if (_cells.TryGetValue(position, out var cell) && (cell.flags & TileFlags.LockColor) == 0)
            {
                cell.color = color;
            }
        }

        /// <summary>Transforms the cell's tile, unless the cell's transform is locked (TileFlags.LockTransform).</summary>
        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform)
        {
            if (_cells.TryGetValue(position, out var cell) && (cell.flags & TileFlags.LockTransform) == 0)
            {
                cell.transform = transform;
            }
        }

        public void SetTileFlags(Vector3Int position, TileFlags flags)
        {
            if (_cells.TryGetValue(position, out var cell))
            {
                cell.flags = flags;
            }
        }

        public void RemoveTileFlags(Vector3Int position, TileFlags flags)
        {
            if (_cells.TryGetValue(position, out var cell))
            {
                cell.flags &= ~flags;
            }
        }

        /// <summary>
        /// Asks the cell's tile for its data again: the cell takes the new sprite and flags, and the colour and
        /// transform too where the new flags lock them.
        /// </summary>
        public void RefreshTile(Vector3Int position)
        {
            if (!_cells.TryGetValue(position, out var cell))
            {
                return;
            }
            var data = GetTileData(cell);
            cell.sprite = data.sprite;
            cell.flags = data.flags;
            if ((data.flags & TileFlags.LockColor) != 0)
            {
                cell.color = data.color;
            }
            if ((data.flags & TileFlags.LockTransform) != 0)
            {
                cell.transform = data.transform;
            }
        }

        public void RefreshAllTiles()
        {
            foreach (var position in new List<Vector3Int>(_cells.Keys))
            {
                RefreshTile(position);
            }
        }

        /// <summary>Shrinks (or grows) cellBounds to the smallest box holding every tile; empty when there is none.</summary>
        public void CompressBounds()
        {
            if (_cells.Count == 0)
            {
                m_Origin = Vector3Int.zero;
                m_Size = Vector3Int.zero;
                return;
            }
            var min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
            var max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
            foreach (var position in _cells.Keys)
            {
                min = Vector3Int.Min(min, position);
                max = Vector3Int.Max(max, position);
            }
            m_Origin = min;
            m_Size = max - min + Vector3Int.one;
        }

        /// <summary>The world position of the point where a tile is anchored in the cell (its centre by default).</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position) => LocalToWorld(CellToLocalInterpolated(position + m_TileAnchor));

        private TileData GetTileData(Cell cell)
        {
            var data = new TileData { color = Color.white, transform = Matrix4x4.identity };
            cell.tile.GetTileData(cell.position, View, ref data);
            return data;
        }

        private void Encapsulate(Vector3Int position)
        {
            if (m_Size.x <= 0 || m_Size.y <= 0 || m_Size.z <= 0)
            {
                m_Origin = position;
                m_Size = Vector3Int.one;
                return;
            }
            var min = Vector3Int.Min(m_Origin, position);
            var max = Vector3Int.Max(m_Origin + m_Size, position + Vector3Int.one);
            m_Origin = min;
            m_Size = max - min;
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            m_Cells.Clear();
            m_Cells.AddRange(_cells.Values);
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _cells.Clear();
            foreach (var cell in m_Cells)
            {
                _cells[cell.position] = cell;
            }
        }

        /// <summary>One cell's content: the tile and what the tile gave the cell.</summary>
        [Serializable]
        private class Cell
        {
            public Vector3Int position;
            public TileBase tile;
            public Sprite sprite;
            public Color color;
            public Matrix4x4 transform;
            public TileFlags flags;
        }
    }
}

// Stand-in for UnityEngine.Tilemaps.Tile: a tile that shows one sprite, tinted and transformed, in every cell it is set
// in. By default its colour is locked (TileFlags.LockColor).
namespace UnityEngine.Tilemaps
{
    public class Tile : TileBase
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Matrix4x4 m_Transform = Matrix4x4.identity;
        [SerializeField] private TileFlags m_Flags = TileFlags.LockColor;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public Matrix4x4 transform
        {
            get => m_Transform;
            set => m_Transform = value;
        }

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = m_Sprite;
            tileData.color = m_Color;
            tileData.transform = m_Transform;
            tileData.flags = m_Flags;
        }
    }
}

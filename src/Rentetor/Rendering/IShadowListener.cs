namespace Rentetor.Rendering
{
    /// <summary>
    /// Told when the shadow of a tilemap it listens to (OrthographicTilemapShadow.Listen) changes.
    /// </summary>
    public interface IShadowListener
    {
        void UpdateShadow();
    }
}

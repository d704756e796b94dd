namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Biome a mission or an enemy belongs to; Always stands for any biome.
    /// </summary>
    public enum EBiome
    {
        Always,
    }
}

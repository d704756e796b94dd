namespace Rentetor.Tools
{
    /// <summary>
    /// What an item of a description shows.
    /// </summary>
    public enum EItemType
    {
        /// <summary>A heading line.</summary>
        Title,
        /// <summary>The description's own text.</summary>
        Description,
        /// <summary>A line of text.</summary>
        Text,
        /// <summary>A rule between parts.</summary>
        Separator,
        /// <summary>A weapon's preview, "characterId:weaponId".</summary>
        WeaponPreview,
    }
}

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// Names, for the inspector, the drop list of a weapon-mod price dictionary's values
    /// (see DictionaryValueDropListAttribute). Nothing at run time.
    /// </summary>
    public class WeaponModsValueDropListGenerator
    {
    }
}

using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Localized texts (display names) keyed by the ability asset.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityTextTable.table.asset", menuName = "ValleLia/Abilities/AbilityTextTable")]
    public class AbilityTextTable : AssetListTextTable<Ability>
    {
    }
}

/*
 * Declares a text table keyed by weapon mod sheets, adding nothing to the base asset-list table.
 */
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "WeaponModTextTable.table.asset", menuName = "ValleLia/WeaponMods/WeaponModTextTable")]
    public class WeaponModTextTable : AssetListTextTable<WeaponModSheet>
    {
    }
}

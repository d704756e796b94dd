/*
 * Holds a serialized starting-configurations table and a list of weapon sheets, as an asset with
 * no behaviour of its own.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class FindWeaponAddressableBug : RentetorScriptableObject
    {
        [SerializeField] private CharacterStartingConfigurationsTable _table;
        [SerializeField] private List<global::Rentetor.ValleLia.Weapons.WeaponSheet> _fails;
    }
}

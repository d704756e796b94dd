/*
 * Maps each ability to a status value, stored in a serialized dictionary that the base ValueTable
 * reads through its Dictionary property. The nested classes close the generic pair and dictionary
 * types so the entries field has concrete types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using Rentetor.Tools.Tables;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "AbilityStatusTable", menuName = "ValleLia/TacticMap/Weapons/AbilityStatusTable")]
    internal class AbilityStatusTable : ValueTable<Ability, SStatus>
    {
        [SerializeField, InlineProperty, HideLabel, DisableContextMenu]
        private SerializedAbilityStatusDictionary _entries;

        protected override IDictionary<Ability, SStatus> Dictionary => _entries;
            
        
        [Serializable]
        private class AbilityStatus : Pair<Ability, SStatus>
        { }

        [Serializable]
        private class SerializedAbilityStatusDictionary : SerializedDictionary<Ability, SStatus, AbilityStatus>
        { }
    }
}

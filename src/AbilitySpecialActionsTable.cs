/*
 * Maps abilities to special action proxies in a serialized dictionary asset and answers lookups in
 * both directions. The lookup by ability goes straight to the dictionary. The lookups by proxy or
 * by proxy id walk the entries in order, so their cost grows with the size of the table.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AbilitySpecialActionsTable", menuName = "ValleLia/TacticMap/AbilitySpecialActionsTable")]
    public class AbilitySpecialActionsTable : RentetorScriptableObject
    {
        /// <summary>
        /// Several abilities can map to the same proxy, which is why the reverse lookup returns a
        /// sequence of abilities.
        /// </summary>
        [SerializeField] private SerializedAbilitySpecialActionDictionary _entries;

        public bool TryGetValue(Ability ability, out SpecialActionProxy specialAction)
        {
            return _entries.TryGetValue(ability, out specialAction);
        }

        public bool TryGetKey(SpecialActionProxy specialAction, out IEnumerable<Ability> abilities)
        {
            abilities = _entries.GetKeysWithValue(specialAction);
            // Succeeds only when at least one ability maps to the proxy; a null or empty result
            // gives false.
            return !abilities.IsNullOrEmpty();
        }
        
        /// <summary>
        /// Gives the first match in the dictionary's enumeration order, so when abilities share a
        /// proxy, that order decides which one is returned.
        /// </summary>
        public bool TryGetFirstKey(SpecialActionProxy specialAction, out Ability ability)
        {
            foreach (KeyValuePair<Ability, SpecialActionProxy> pair in _entries)
            {
                if (pair.Value == specialAction)
                {
                    ability = pair.Key;
                    return true;
                }
            }
            ability = null;
            return false;
        }
        
        /// <summary>
        /// Compares the id with each proxy's UniqueId by string equality and stops at the first
        /// match; a miss sets the output to null.
        /// </summary>
        public bool TryGetValueById(string specialActionId, out SpecialActionProxy specialAction)
        {
            foreach (SpecialActionProxy proxy in _entries.Values)
            {
                if (specialActionId == proxy.UniqueId)
                {
                    specialAction = proxy;
                    return true;
                }
            }
            specialAction = null;
            return false;
        }
        
        /// <summary>
        /// Gives the generic pair and dictionary concrete, non-generic types so Unity can serialize
        /// them.
        /// </summary>
        [System.Serializable]
        private class AbilitySpecialAction : Pair<Ability, SpecialActionProxy> { }

        [System.Serializable]
        private class SerializedAbilitySpecialActionDictionary : SerializedDictionary<Ability, SpecialActionProxy, AbilitySpecialAction> { }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Asset listing a set of abilities (e.g. the ones the UI hides).
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityTable", menuName = "ValleLia/Abilities/AbilityTable")]
    public class AbilityTable : RentetorScriptableObject
    {
        [SerializeField] private List<Ability> _entries = new List<Ability>();

        public bool Contains(Ability ability) => _entries.Contains(ability);
    }
}

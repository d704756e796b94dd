using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Asset holding a shared list of abilities (e.g. the ones a vehicle gives).
    /// </summary>
    [CreateAssetMenu(fileName = "AbilitiesSheet", menuName = "ValleLia/Abilities/AbilitiesSheet")]
    public class AbilitiesSheet : RentetorScriptableObject
    {
        [SerializeField] private List<Ability> _abilities = new List<Ability>();

        public List<Ability> GetAbilities => _abilities;
    }
}

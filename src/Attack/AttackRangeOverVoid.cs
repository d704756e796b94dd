/*
 * Decides, from inspector-configured lists of abilities and weapon systems, whether a given attack
 * qualifies.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{

    [CreateAssetMenu(fileName = "AttackRangeOverVoid", menuName = "ValleLia/TacticMap/Attack/AttackRangeOverVoid")]
    public class AttackRangeOverVoid : RentetorScriptableObject
    {
        [SerializeField] List<WeaponSystem> _includeSystems = null;
        [SerializeField] List<Ability> _include = null;
        [SerializeField] List<Ability> _exclude = null;

        internal bool CheckIncludeNodes(AttackContext attack)
        {
            if (attack == null)
            {
                return false;
            }

            // Exclusion is checked first, so an ability found in both lists rejects the attack.
            // Otherwise an included ability accepts the attack before the weapon system is
            // considered.
            if (attack.HasAnyAbility(_exclude))
            {
                return false;
            }

            if (attack.HasAnyAbility(_include))
            {
                return true;
            }

            // A missing weapon or sheet yields a null system here.
            WeaponSystem system = attack.Weapon.Safe()?.Sheet.Safe()?.System;
            return _includeSystems.Contains(system);
        }
    }

}

/*
 * After an attack, adds characteristic modifiers to units that were hit. The modifiers come from a
 * table keyed by the hit unit's own unit and weapon abilities. The code walks the attack and,
 * recursively, its complementary attacks, so hits from every part of a combined attack count.
 * HasValidTargets runs the same lookup as the routine so the step can be skipped when no modifier
 * would be added.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "HitModifiersPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/HitModifiersPostProcessor")]
    internal class HitModifiersPostProcessor : AttackPostProcessor
    {
        [SerializeField] private HitModifiersTable _abilityModifiersTable;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (!HasValidTargets(attack))
            {
                postProcess = null;
                return false;
            }
            postProcess = GetPostProcess(attack);
            return true;
        }

        private bool HasValidTargets(AttackContext attack)
        {
            // Only targets under the Hit filter are considered.
            using (var targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Hit))
            {
                foreach (var target in targets)
                {
                    if (TryGetModifiers(attack, target, out var modifiers))
                    {
                        // The lookup result is only needed for the yes-or-no answer, so it goes
                        // back to the pool at once.
                        modifiers.Free();
                        return true;
                    }
                }
            }

            foreach (var complement in attack.ComplementaryAttacks)
            {
                if (HasValidTargets(complement)) return true;
            }

            return false;
        }

        private IEnumerator GetPostProcess(AttackContext attack)
        {
            using (var targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.Hit))
            {
                foreach (var target in targets)
                {
                    if (TryGetModifiers(attack, target, out var modifiers))
                    {
                        // The modifiers go onto the hit unit, then the pooled container is freed.
                        target.GetCharacterTarget().AddModifiers(modifiers, true);
                        modifiers.Free();
                    }
                }
            }

            foreach (var complement in attack.ComplementaryAttacks)
            {
                // Complementary attacks are handled after this attack's own targets, each as a
                // nested routine.
                yield return GetPostProcess(complement);
            }
        }

        private bool TryGetModifiers(AttackContext attack, Target target, out Modifiers modifiers)
        {
            modifiers = Modifiers.Pool();

            // Collects the ability modifiers once; they are then added to the result once per hit.
            using var pModifiers = Modifiers.Pool(); //Where modifiers to be added are stored

            var instance = target.GetCharacterTarget();
            // Null or dead character targets get nothing.
            if (instance == null || !instance.Alive) return false;

            //Check abilities
            using (var pAbilities = PoolableList<Ability>.Pool())
            {
                instance.FillUnitAndWeaponAbilities(pAbilities.List);
                foreach (var ability in pAbilities.List)
                {
                    if (_abilityModifiersTable.TryGetValue(ability, out var sModifiers))
                    {
                        pModifiers.Add(sModifiers.modifiers);
                    }
                }
            }

            if (pModifiers.IsNullOrEmpty()) return false;

            //Check if the target has been hit
            foreach (var hit in attack.Hits)
            {
                // Added once for each hit that includes the target: a unit in two hits gets the
                // collected set added twice.
                if (hit.Targets.Contains(target))
                {
                    modifiers.Add(pModifiers);
                }
            }

            //Clean ups to not return Modifiers if no modifier has been added
            if (modifiers.IsNullOrEmpty())
            {
                modifiers.Free();
                modifiers = null;
                return false;
            }

            return true;
        }
    }
}

/*
 * Counts the enemies or bosses killed by an attack and its nested attacks, then picks which
 * characters earn a bonus action tied to one of three configured abilities. A special rush goes to
 * the base attacker of a special action. Rush needs an exact kill count, and multikill needs at
 * least a count. The chosen pairs sit in a dictionary shared between PostProcess and the coroutine
 * it returns. Run that coroutine before the next PostProcess call, because that call clears the
 * dictionary first.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "RushPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RushPostProcessor")]
    public class RushPostProcessor : AttackPostProcessor
    {
        [SerializeField] private ApplyBonusAction _bonusAction;
        [Header("Rush"), SerializeField] private SRush _rush;
        [Header("Special Rush"), SerializeField] private SRush _specialRush;
        [Header("Multikill"), SerializeField] private SRush _multikill;

        /// <summary>
        /// Lazily created by CharactersForcedTrigger and kept out of serialization, so this asset
        /// never saves per-attack state.
        /// </summary>
        [System.NonSerialized]
        private Dictionary<CharacterInstance, Ability> _charactersForcedTrigger = null;
        private Dictionary<CharacterInstance, Ability> CharactersForcedTrigger
        {
            get => _charactersForcedTrigger ??= new Dictionary<CharacterInstance, Ability>();
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            int frags = attack.CountEnemiesOrBossKilledRecursive();

            // Cleared before the zero-kill exit, so entries from an earlier attack never carry
            // into this one.
            CharactersForcedTrigger.Clear();

            if (frags <= 0) return false;

            AttackContext baseAttack = attack.GetBase();

            // Only the base attack is checked for special rush, and only its attacker receives it.
            if (baseAttack.IsSpecialAction && baseAttack.HasAbility(_specialRush.ability) && frags >= _specialRush.requiredFrags)
            {
                ForceTrigger(baseAttack.Attacker, _specialRush.ability);
            }

            using (attack.PoolAttackersRecursive(out var attackers))
            {
                foreach (CharacterInstance attacker in attackers)
                {
                    // Rush needs exactly requiredFrags and multikill at least that many. With both
                    // set to 2, two kills trigger both, while three kills trigger only multikill.
                    if (attacker.HasAbility(_rush.ability) && frags == _rush.requiredFrags)
                    {
                        ForceTrigger(attacker, _rush.ability); 
                    }

                    if (attacker.HasAbility(_multikill.ability) && frags >= _multikill.requiredFrags)
                    {
                        ForceTrigger(attacker, _multikill.ability);
                    }
                }
            }

            if (CharactersForcedTrigger.IsNullOrEmpty()) return false;

            postProcess = PostProcess();

            return true;
        }

        IEnumerator PostProcess()
        {
            foreach (KeyValuePair<CharacterInstance, Ability> pair in CharactersForcedTrigger)
            {
                // Skips characters for which IsNull, HasActionBonus or HasAction report true, and
                // grants one bonus action to each of the others in turn.
                if (pair.Key.IsNull() || pair.Key.HasActionBonus() || pair.Key.HasAction()) continue;
                yield return _bonusAction.AddBonusAction(pair.Key, 1, pair.Value);
            }

            CharactersForcedTrigger.Clear();
        }
        
        /// <summary>
        /// Holds one entry per character, so a later trigger replaces an earlier ability. An
        /// attacker qualifying for special rush, rush and multikill ends up with the multikill
        /// ability.
        /// </summary>
        private void ForceTrigger(CharacterInstance target, Ability ability)
        {
            CharactersForcedTrigger[target] = ability;
        }

        [System.Serializable]
        private struct SRush
        {
            public Ability ability;
            public int requiredFrags;
        }
    }
}

/*
 * Grants bonus movement to characters whose dynamize ability triggered, either from a non-special
 * attack made inside an electric mine's area of effect or from an explicit ForceTrigger call.
 * Triggers collect in a lazily created character-to-ability map that persists on the asset between
 * attacks. PostProcess adds the attack-based triggers and schedules work only if the map is
 * non-empty. The coroutine then counts a use for each ability, plays the movement bonus and clears
 * the map. NarReactTriggerCount is a separate public counter with add and reset helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenuAttribute(fileName = "DynamizePostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/DynamizePostProcessor")]
    public class DynamizePostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private AbilityUsesCount _abilityUsesCount;
        [SerializeField]
        private AoeComputer _aoeComputer;
        [Header("Dynamize")]
        [SerializeField]
        private Ability _dynamize;
        [SerializeField]
        private int _bonusMovementPoints = 3;
        [SerializeField]
        private ApplyBonusMovement _applyBonusMovement;

        public int NarReactTriggerCount;
        /// <summary>
        /// Not serialized, so the map starts null and is built on first use. It is keyed by
        /// character, so a second trigger for the same character replaces the stored ability rather
        /// than adding a second bonus.
        /// </summary>
        [NonSerialized]
        private Dictionary<CharacterInstance, Ability> _charactersForcedTrigger;

        private Dictionary<CharacterInstance, Ability> CharactersForcedTrigger =>
            _charactersForcedTrigger ?? (_charactersForcedTrigger = new Dictionary<CharacterInstance, Ability>());

        public void AddNarReactTriggerCount(int value)
        {
            NarReactTriggerCount += value;
        }

        public void ResetNarReactTriggerCount()
        {
            NarReactTriggerCount = 0;
        }

        /// <summary>
        /// When a dynamize effect is purely forced and nonconditional, use this method
        /// </summary>
        public void ForceTrigger(CharacterInstance target)
        {
            ForceTrigger(target, _dynamize);
        }

        /// <summary>
        /// Queued triggers are paid out by the next PostProcess that runs, even if that attack has
        /// no dynamize hit. Calling this while the coroutine is iterating the map would modify a
        /// Dictionary during enumeration, which throws.
        /// </summary>
        public void ForceTrigger(CharacterInstance target, Ability ability)
        {
            CharactersForcedTrigger[target] = ability;
        }
        
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            using (attack.PoolAttacksWithAbility(_dynamize, out var dynamizeAttacks))
            {
                foreach (var dynamizeAttack in dynamizeAttacks)
                {
                    if (!dynamizeAttack.IsSpecialAction && IsInAOE(dynamizeAttack))
                    {
                        ForceTrigger(dynamizeAttack.Attacker, _dynamize);
                    }
                }
            }

            if (CharactersForcedTrigger.IsNullOrEmpty())
            {
                return false;
            }

            postProcess = PostProcess();
            return true;
        }

        /// <summary>
        /// True as soon as the attacker stands on any node of any electric mine's computed area on
        /// the attack's graph; the first match ends the search.
        /// </summary>
        private bool IsInAOE(AttackContext attack)
        {
            using (attack.Graph.PoolPropModules<ElectricMine>(out var mines))
            {
                foreach (var mine in mines)
                {
                    using (mine.PoolAoeNodes(attack.Graph, _aoeComputer, out var nodes))
                    {
                        if (nodes.Contains(attack.Attacker.CurrentNode) && !attack.IsSpecialAction)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private IEnumerator PostProcess()
        {
            foreach (var dynamize in CharactersForcedTrigger)
            {
                // Entries whose character reports IsNull are skipped without counting a use or
                // granting movement.
                if (!dynamize.Key.IsNull())
                {
                    _abilityUsesCount.IncrementUses(dynamize.Key, dynamize.Value);
                    yield return _applyBonusMovement.AddBonusMovementFeedback(dynamize.Key, _bonusMovementPoints, dynamize.Value);
                }
            }
            // The map is emptied only after every entry has been processed, so each queued trigger
            // is paid once per completed run.
            CharactersForcedTrigger.Clear();
        }
    }
}

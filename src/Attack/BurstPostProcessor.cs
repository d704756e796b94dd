/*
 * Empties surge adrenaline from attackers after attacks that spend it. PostProcess always
 * schedules the coroutine, which checks each enumerated hit in turn. A hit with the override
 * ability is exempt. Otherwise a hit with the burst ability, or with the glass tank ability on a
 * special action, clears its attacker's surge.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "BurstPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/BurstPostProcessor")]
    internal class BurstPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;
        [SerializeField]
        private Ability _burst;
        [SerializeField]
        private Ability _glassTank;
        [SerializeField]
        private Ability _overrideBurst;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            using (original.EnumerateAttacks(out var hits))
            {
                foreach (var hit in hits)
                {
                    if (hit.HasAbility(_overrideBurst))
                    {
                        continue;
                    }

                    if (hit.HasAbility(_burst) || (hit.HasAbility(_glassTank) && hit.IsSpecialAction))
                    {
                        yield return ConsumeSurge(hit.Attacker);
                    }
                }
            }
        }

        /// <summary>
        /// Not an iterator, so the surge is cleared and the update callback fired at the moment of
        /// the call. The returned null gives the caller's yield nothing to wait on.
        /// </summary>
        private IEnumerator ConsumeSurge(CharacterInstance unit)
        {
            _applyAdrenaline.ClearSurge(unit);
            unit.CallUpdateCallback();
            return null;
        }
    }
}

/*
 * After any attack, gives each player party unit with the reboot ability a bonus status if the
 * attack killed at least one after-image unit, counting kills from nested attacks. The override
 * always returns a coroutine. The status is applied once per reboot user, however many
 * after-images fell.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "RebootAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RebootAttackPostProcessor")]
    internal class RebootAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private CharacterParty _playerPary = default;
        [SerializeField] private Abilities.Ability _reboot = default;
        [SerializeField] private CharacterSheet _afterImage = default;
        [SerializeField] private string _feedback = "Reboot";
        [SerializeField] private Status _bonusStatus = default;
        [SerializeField] private ApplyStatusDurationBonusTable _bonusTable = default;
        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);

            return true;
        }
        private IEnumerator PostProcess(AttackContext context)
        {
            // The three pooled lists stay alive across the yields below and are released as the
            // coroutine leaves each using block.
            using (_playerPary.PoolUnitsWithAbility(_reboot, out List<CharacterInstance> rebootUsers))
            {
                using (context.PoolUnitsKilledRecursive(out List<CharacterInstance> unitsKilled))
                {
                    using (unitsKilled.PoolUnitsWithSheet(_afterImage, out List<CharacterInstance> afterImageUnitsKilled))
                    {
                        // Only the presence of an after-image kill matters here; two such kills
                        // still give one application per user.
                        if (afterImageUnitsKilled.Count > 0)
                        {
                            foreach (var unit in rebootUsers)
                            {
                                // Each reboot user receives the status on itself, one at a time,
                                // and each application is awaited before the next starts.
                                yield return ApplyStatus.Apply(unit, _bonusTable, unit, _bonusStatus, -1, _feedback, _reboot);
                            }
                        }
                    }
                }
            }
        }
    }
}

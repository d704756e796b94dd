/*
 * Gives the bonus status to after-image attackers while any player-party unit has the flashbang
 * ability. PostProcess always returns true with the coroutine, so every check happens when the
 * coroutine runs. It collects the attackers across the attack chain and applies the status through
 * the duration bonus table to each one built from the after-image sheet.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FlashbangAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/FlashbangAttackPostProcessor")]
    class FlashbangAttackPostProcessor: AttackPostProcessor
    {
        [SerializeField]
        private CharacterParty _playerPary;
        [SerializeField]
        private Abilities.Ability _flashbang;
        [SerializeField]
        private ValleLia.Characters.CharacterSheet _afterImage;
        [SerializeField]
        private string _feedback = "Flashbang";
        [SerializeField]
        private Status _bonusStatus;
        [SerializeField]
        private ApplyStatusDurationBonusTable _bonusTable;

        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(AttackContext context)
        {
            // Each "is var" test always succeeds. It only names the pooled list so the following
            // using frees it, and all three pools are freed when the block exits.
            if (_playerPary.PoolUnitsWithAbility(_flashbang, out var blinded) is var p1)
            using (p1)
            if (context.PoolAttackersRecursive(out var attackers) is var p2)
            using (p2)
            if (attackers.PoolUnitsWithSheet(_afterImage, out var attackerAfterImage) is var p3)
            using (p3)
            {
                if (blinded.Count > 0)
                {
                    foreach (var unit in attackerAfterImage)
                    {
                        yield return ApplyStatus.Apply(unit, _bonusTable, unit, _bonusStatus, -1, _feedback, _flashbang);
                    }
                }
            }
        }
    }
}

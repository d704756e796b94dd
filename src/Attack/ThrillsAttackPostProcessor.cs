/*
 * Grants _adrenalineGain adrenaline to every target of the attack that has _ability, showing each
 * gain's feedback one after another.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ThrillsAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ThrillsAttackPostProcessor")]
    class ThrillsAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Ability _ability;
        [SerializeField] private int _adrenalineGain = 2;
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            // All targets are pooled, whatever their state, and only those holding _ability gain
            // adrenaline.
            using var pool = attack.PoolAllTargets(out var targets);
            foreach (Target target in targets)
            {
                if (target.HasAbility(_ability))
                {
                    yield return _applyAdrenaline.AddAdrenalineFeedback(target.GetCharacterTarget(), _adrenalineGain, _ability);
                }
            }
        }
    }
}

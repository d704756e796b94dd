/*
 * Refreshes the protection status on every attack target that already has it and is a character.
 * All of the work is done at once, and no coroutine is returned.
 */
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ProtectionAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ProtectionAttackPostProcessor")]
    public class ProtectionAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Status _protection = default;
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (PoolableList<Target>.Pool(out List<Target> targets))
            {
                // Targets are copied into a pooled list, which is released when the using block
                // ends.
                attack.TargetsContext.FillAlltargets(targets);

                foreach (Target target in targets)
                {
                    if (target.HasStatus(_protection) == false) continue;

                    if (target.TryGetCharacterTarget(out CharacterInstance targetInstance))
                    {
                        targetInstance.AddStatus(_protection, false);
                    }
                }
            }

            // The status work is finished synchronously, so there is no coroutine to hand back.
            postProcess = null;

            return false;
        }
    }
}

/*
 * A special action post processor that always runs. For each alive player unit in turn, it yields
 * the attack post processor's TryAddBonus routine, and the pooled unit list is returned when the
 * loop ends.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    internal class BrickwallSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private Abilities.Ability _determination;
        [UnityEngine.SerializeField] private CharacterParty _playerParty;
        [UnityEngine.SerializeField] private BrickwallAttackPostProcessor _processor;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            // This returns true with no condition on the context, so it applies after every
            // special action it is attached to.
            return true;
        }

        private System.Collections.IEnumerator PostProcess()
        {
            using (_playerParty.PoolActualPlayerUnitsAlive(
                out System.Collections.Generic.List<CharacterInstance> units))
            {
                foreach (var unit in units)
                {
                    yield return _processor.TryAddBonus(unit);
                }
            }
        }
    }
}

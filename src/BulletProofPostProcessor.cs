/*
 * Revives dead units that have a bullet-proof effect with revives left for this mission.
 * PostProcess first hands the map's current agents to the use-count table's
 * CleanCharacterInstances. It then builds one revive coroutine for each dead agent that qualifies
 * and chains them into a single sequence. Each revive may focus the camera, counts one use of the
 * ability and shows feedback. It then heals, revives through the party, plays an adrenaline surge
 * and may trigger a narration line. CanRevive and TryGetHeal run only the effect and use-count
 * check, for callers outside the flow.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.BulletProof;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "BulletProofPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/BulletProofPostProcessor")]
    internal class BulletProofPostProcessor : FlowPostProcessor
    {
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private Characteristic _health;
        [SerializeField]
        private AbilityUsesCount _abilityUsesCountTable;
        [SerializeField]
        private CharacterParty _characterParty;
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;
        [SerializeField]
        private BulletProofEffectTable _bulletProofTable;
        [SerializeField]
        private CharacterNarrationFactory _narrationFactory;
        [SerializeField]
        private bool _narrationBlocksFlow;
        [SerializeField]
        private CharacterInstanceTextTable _texts;

        [SerializeField]
        private bool _revertDeathCount = true;

        [SerializeField]
        private int _narrationProbability = 100;

        /// <summary>
        /// The unit's death and the vehicle on its node are not checked here, so this can return
        /// true for a living unit whose effect still has uses left.
        /// </summary>
        public bool CanRevive(CharacterInstance unit)
        {
            return TestCondition(unit, out _);
        }

        public bool TryGetHeal(CharacterInstance unit, out int healedHP)
        {
            bool condition = TestCondition(unit, out BulletProofEffect effect);
            // When the check fails, healedHP is 0. Otherwise it is the effect's HealthAfterRevive
            // as configured, before Heal caps it with the unit's maximum health.
            healedHP = condition ? effect.HealthAfterRevive : 0;

            return condition;
        }

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            // The clean-up runs before any use count is read by TestCondition below.
            _abilityUsesCountTable.CleanCharacterInstances(_flow.TacticMap.Agents);
            return TestCondition(_flow.TacticMap.Agents, out postProcess);
        }
        private bool TestCondition(List<CharacterInstance> agents, out IEnumerator postProcess)
        {
            postProcess = null;
            foreach (CharacterInstance unit in agents)
            {
                if (TestCondition(unit, out BulletProofEffect effect)
                    && NeedRevive(unit))
                {
                    IEnumerator currentPostProcess = PostProcess(unit, effect);
                    // The first qualifying unit's routine becomes the sequence and later ones are
                    // appended. For example, if agents A and B both qualify, A is fully revived
                    // before B starts.
                    if (postProcess == null)
                    {
                        postProcess = currentPostProcess;
                    }
                    else
                    {
                        postProcess = postProcess.Append(currentPostProcess);
                    }
                }
            }

            // Null means no agent qualified, so false tells the caller there is nothing to run.
            return postProcess != null;
        }


        private bool TestCondition(CharacterInstance unit, out BulletProofEffect effect)
        {
            // The && stops before effect is read when the unit has no effect. For example, with
            // ReviveTimeByMission 1 and no use counted, the revive is allowed. After IncrementUses
            // the count is 1 and the check fails for the rest of the mission.
            return _bulletProofTable.TryGetEffect(unit, out effect)
                && _abilityUsesCountTable.GetAbilityUsedCount(unit, effect.Ability) < effect.ReviveTimeByMission;
        }

        private bool NeedRevive(CharacterInstance unit)
        {
            // Units that are alive, off the grid or sharing a node with a vehicle are skipped,
            // even if their effect still has uses.
            return unit.Alive is false
                && unit.CurrentNode != null
                && _flow.TacticMap.TryFindVehicleOnNode(unit.CurrentNode, out _) is false;
        }

        private IEnumerator PostProcess(CharacterInstance unit, BulletProofEffect effect)
        {
            // The camera is optional. The coroutine only waits for a focus when the unit is
            // outside the viewport.
            if (_flow.Camera.IsNotNull() && _flow.Camera.IsInViewport(unit.transform) is false)
            {
                yield return _flow.Camera.FocusNode(unit.CurrentNode);
            }

            // The use is counted before any feedback or healing runs. From here on, CanRevive and
            // TryGetHeal already see one fewer revive left.
            _abilityUsesCountTable.IncrementUses(unit, effect.Ability);
            yield return CharacterFeedback.FeedbackAbility(effect.FeedbackText, unit, effect.Ability);

            int maxHealth = unit.GetCharacterValue(_health);
            // The unit's value for the _health characteristic is passed to Heal as the maximum.
            unit.Heal(effect.HealthAfterRevive, maxHealth);

            // _revertDeathCount is passed through to the party. It defaults to true.
            _characterParty.ReviveCharacter(unit, _flow.TacticMap, _revertDeathCount);
            yield return unit.PlayRevive();

            yield return _applyAdrenaline.AddSurgeFeedback(unit, effect.DodgeBonus, effect.Ability);

            yield return Narration(unit);
        }

        private IEnumerator Narration(CharacterInstance unit)
        {
            // With the default probability of 100, the roll is expected to pass each time. On a
            // failed roll, the revive ends without narration.
            if (RandomHelper.Roll100(_narrationProbability) is false)
            { yield break; }

            CharacterNarrationContext context = _narrationFactory.GetContext();
            context.speaker = unit;
            // Whether the narration holds up the flow comes from the serialized
            // _narrationBlocksFlow.
            context.blockFlow = _narrationBlocksFlow;
            yield return _narrationFactory.TriggerText(context, _texts);
        }
    }
}

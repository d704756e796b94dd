/*
 * Executes the selected character's special action. GetRun first checks that the character's
 * current action matches the selected one and that the shared context was validated, then runs
 * everything inside a scope that blocks the tactic map view. Run plays audio and the UI animation,
 * spends the attack point and the adrenaline cost, uses the action, performs any attacks, clears
 * the action from the unit, counts the ability use, post-processes, records the action on the map
 * and tries to reveal the next room. The context it reads is the one PrepareSpecialAction fills,
 * and it is reset at the end.
 */
using System.Collections;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class PerformSpecialAction : TransitionView
    {
        [Header("Selection")]
        [SerializeField] protected CharacterInstanceReference _selectedCharacter;
        [SerializeField] private SpecialActionProxyReference _selectedAction;
        [SerializeField] private SpecialActionContextReference _context;

        [Header("Perform and PostProcess")]
        [SerializeField] private SpecialActionPostProcess _postProcess;
        [SerializeField] private PerformAttack _performAttack;
        [SerializeField] private Adrenaline.ApplyAdrenaline _applyAdrenaline;
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private SpecialActionUiAnimation _uiAnimation;
        [SerializeField] private Characters.AbilityUsesCount _abilityUsesCountTable;
        [SerializeField] private AbilitySpecialActionsTable _abilitySpecialActionsTable;
        [SerializeField] private Characters.UnitsTrackedData _trackedData;

        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _audioEvent;

        /// <summary>
        /// Null when no character is selected or the character has no action. GetRun compares this
        /// value with the selected action reference.
        /// </summary>
        private SpecialActionProxy SpecialAction => _selectedCharacter?.Object?.CurrentSpecialAction;

        public IEnumerator Run(CharacterInstance unit, SpecialActionProxy action)
        {
            _audioPlayer.Play(_audioEvent);

            yield return _uiAnimation.Run(unit, action);

            // Only non-attack actions consume an attack point at this step. The two attack types
            // go on to run attack contexts in Perform.
            if (action.Type != ESpecialActionType.Attack && action.Type != ESpecialActionType.ChainedAttacks)
            {
                unit.ConsumeAttackPoint();
            }

            // The cost is computed from the tracked data and the adrenaline component, then
            // subtracted by adding its negative; for example, a cost of 3 becomes
            // AddAdrenaline(unit, -3).
            _context.Object.SetupCost(_trackedData, _applyAdrenaline);
            int cost = _context.Object.cost;
            _applyAdrenaline.AddAdrenaline(unit, -cost);
            // isRunning is set before Use and hasBeenRun after it, so the two flags mark the
            // phases on either side of Use.
            _context.Object.isRunning = true;

            yield return action.Use(_context.Object);
            _context.Object.hasBeenRun = true;

            yield return Perform(unit, action);

            // The action is cleared from the unit once it has run. The local action variable is
            // still used below for the ability lookup and the count.
            unit.SetSpecialAction(null, false);

            // A use is counted only when the action maps to an ability in the table.
            if (_abilitySpecialActionsTable.TryGetFirstKey(action, out Abilities.Ability ability))
            {
                _abilityUsesCountTable.IncrementUses(unit, ability);
            }

            yield return _postProcess.PostProcess(_context.Object);

            _context.Object.tacticMap.RecordSpecialAction(_context.Object);

            yield return _flow.TryRevealNextRoom();

            // Reset comes last, after post-processing, recording and the room reveal have read the
            // context. Listeners are then notified and the unit is refreshed.
            _context.Object.Reset();
            SAContext.onValueChanged?.Invoke();
            unit.CallUpdateCallback();
        }

        protected override IEnumerator GetRun()
        {
            if (SpecialAction == null || SpecialAction != _selectedAction.Object)
            {
                yield break;
            }
            // Nothing runs unless the prepared context was validated.
            if (!_context.Object.validated)
            {
                yield break;
            }

            var unit = _selectedCharacter.Object;
            var action = SpecialAction;
            // The view stays blocked for all of Run, including the room reveal. The scope is
            // disposed when the iteration leaves the using block.
            using (_flow.TacticMap.BlockViewScope())
            {
                yield return Run(unit, action);
            }
        }

        private IEnumerator Perform(CharacterInstance unit, SpecialActionProxy action)
        {
            // Attack reuses the factory's current attack and ChainedAttacks builds two attacks.
            // Every branch cleans the action up, and for attacks that clean-up sits between
            // running and post-processing.
            switch (action.Type)
            {
                case ESpecialActionType.Attack:
                {
                    // Runs the factory's current attack, and the same object is post-processed
                    // after the clean-up.
                    yield return _performAttack.RunAttack(_attackFactory.CurrentAttack);
                    yield return Clean(unit, action);
                    yield return _performAttack.PostProcess(_attackFactory.CurrentAttack);
                    break;
                }
                case ESpecialActionType.ChainedAttacks:
                {
                    AttackContext firstAttack = _attackFactory.GetAttack(_flow.TacticMap, _context.Object.user, _context.Object.user.CurrentNode, _context.Object.targetNode);
                    firstAttack.SetCost(0); // SpecialAction was already paid for upfront, all attacks should be free
                    yield return _performAttack.RunAttack(firstAttack);

                    // The second attack starts at the first attack's target node and aims at the
                    // second target, so the chain continues from where the first hit landed.
                    AttackContext chainedAttack = _attackFactory.CreateAttack(_flow.TacticMap, _context.Object.user, _context.Object.targetNode, _context.Object.secondTarget);
                    yield return _performAttack.RunAttack(chainedAttack);

                    yield return Clean(unit, action);

                    // Both attacks are post-processed only after both have run and the action is
                    // cleaned, in the order they were created.
                    yield return _performAttack.PostProcess(firstAttack);
                    yield return _performAttack.PostProcess(chainedAttack);
                    break;
                }
                default:
                {
                    yield return Clean(unit, action);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs CleanUp and then CleanPrepare on the shared context, the same order that
        /// PerformStrategicAsset uses.
        /// </summary>
        private IEnumerator Clean(CharacterInstance unit, SpecialActionProxy action)
        {
            yield return action.CleanUp(_context.Object);
            yield return action.CleanPrepare(_context.Object);
        }
    }
}

/*
 * Displays the entity tied to the main or secondary objective of the current context in a
 * character, boss or prop view, and raises a flag telling whether an entity exists. The entity
 * comes from the objective evaluator. The matching view receives the instance and the other two
 * are cleared, so at most one view shows something at a time. Vehicle and miner entities clear all
 * views and show nothing.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    public class ObjectiveEntityElement : ObjectivesContextUiElement
    {
        [SerializeField] private MissionObjectiveEvaluator _objectiveEvaluator = null;
        [SerializeField] private BoolTarget _hasEntity = null;
        [SerializeField] private CharacterInstanceUI _characterView = null;
        [SerializeField] private BossInstanceUI _bossView = null;
        [SerializeField] private PropUI _propView = null;

        /// <summary>
        /// Chooses which objective of the context this element follows: main when true, secondary
        /// otherwise.
        /// </summary>
        [SerializeField] private bool _isMain = true;

        protected override void SetUp(ObjectivesContext instance)
        {
            // The null-conditional access makes a missing context behave like a missing objective.
            var objective = _isMain ? instance?.MainObjective : instance?.SecondaryObjective;
            if (objective.IsNull())
            {
                _hasEntity.SafeSetValue(false);
                Clear();
                return;
            }

            // The flag follows the evaluator's answer, while the views follow whether the returned
            // entity is empty; the two are set independently.
            var hasEntity = _objectiveEvaluator.TryGetObjectiveEntity(objective, out var entity);
            _hasEntity.SafeSetValue(hasEntity);

            SetUpEntity(instance, objective, entity);
        }

        private void SetUpEntity(ObjectivesContext instance, MissionObjective objective, SEntity entity)
        {
            if (entity.isEmpty)
            {
                Clear();
                return;
            }

            // Clearing the non-matching views before setting the matching one keeps a previous
            // entity of another kind from staying visible.
            Clear(entity);
            switch (entity.entityType)
            {
                case ETargetType.Character:
                    _characterView.Safe()?.SetInstance(entity.GetEntity<CharacterInstance>());
                    break;
                case ETargetType.Destructible:
                    // Props are reached through the destructible's Prop rather than through
                    // GetEntity.
                    _propView.Safe()?.SetInstance(entity.destructible.Prop);
                    break;
                case ETargetType.BossModule:
                    _bossView.Safe()?.SetInstance(entity.GetEntity<BossInstance>());
                    break;
                case ETargetType.Vehicle:
                case ETargetType.Miner:
                    break;
            }
        }

        private void Clear()
        {
            _characterView.Safe()?.SetInstance(null);
            _propView.Safe()?.SetInstance(null);
            _bossView.Safe()?.SetInstance(null);
        }

        /// <summary>
        /// Clears only the views that do not match the entity type and leaves the matching one for
        /// SetUpEntity to overwrite; any other type clears all three.
        /// </summary>
        private void Clear(SEntity entity)
        {
            switch (entity.entityType)
            {
                case ETargetType.Character:
                    _propView.Safe()?.SetInstance(null);
                    _bossView.Safe()?.SetInstance(null);
                    break;
                case ETargetType.BossModule:
                    _characterView.Safe()?.SetInstance(null);
                    _propView.Safe()?.SetInstance(null);
                    break;
                case ETargetType.Destructible:
                    _characterView.Safe()?.SetInstance(null);
                    _bossView.Safe()?.SetInstance(null);
                    break;
                default:
                    Clear();
                    break;
            }
        }
    }
}

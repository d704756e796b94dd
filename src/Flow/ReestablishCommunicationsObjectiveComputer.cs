/*
 * Tracks an objective to keep a communications tent standing for a number of turns, and supplies
 * hover feedback and a focus entity for it. Antennas and tents come from the tactic map as pooled
 * lists that are released when each using block ends, so no list is kept past that block.
 * TryEvaluate fails once no tent is left alive and completes when the flow's turn counter passes
 * the objective's turn count. TryFormat and TryFormatDetails write the turn count and the
 * remaining turns into lazily created localization variables before they read the text.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "ReestablishCommunicationsObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/" + nameof(ReestablishCommunicationsObjectiveComputer))]
    internal class ReestablishCommunicationsObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private MissionObjectiveType _reestablishCommunications = default;
        [SerializeField] private Characteristic _turnsCount = default;

        [Header("Feedbacks")]
        [SerializeField] private LocalizedStringHandler _antennaHoverFeedback = default;
        [SerializeField] private LocalizedStringHandler _tentHoveredFeedback = default;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizedStringHandler _localizedDetails = default;
        [SerializeField] private LocalizeVariableDescription _turnsDescription = default;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription = default;

        private IntVariable _turnsVar = null;
        private IntVariable _turnsLeftVar = null;

        private IntVariable TurnsVar => _turnsVar ??= new();
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new();

        /// <summary>
        /// Every antenna and tent node gets its hover text, which replaces any text already stored
        /// for that node. The return value reports whether the map has any such prop at all.
        /// </summary>
        public override bool TryFillFeedbacks(MissionObjective objective, Dictionary<Pathfinding.Node, string> feedbacks)
        {
            // Both pooled lists are returned when these using blocks end, so they are read only
            // inside them.
            using (_flow.TacticMap.PoolPropModules(out List<CommunicationsAntenna> antennas))
            using (_flow.TacticMap.PoolPropModules(out List<CommunicationsTent> tents))
            {
                foreach (var antenna in antennas)
                    feedbacks[antenna.Origin] = _antennaHoverFeedback.GetLocalizedString();

                foreach (var tent in tents)
                    feedbacks[tent.Origin] = _tentHoveredFeedback.GetLocalizedString();

                return (antennas.Count > 0) || (tents.Count > 0);
            }
        }

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _reestablishCommunications)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            int turnsToEstablish = objective.GetValue(_turnsCount);

            // The tent check runs before the turn check, so losing the tent fails the objective
            // even on the turn that would have completed it.
            if (HasTentAlive() == false)
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // There is no positive guard on the count. With a count of 3, turns 1 to 3 stay
            // ongoing and turn 4 completes.
            if (_flow.Turns > turnsToEstablish)
            {
                status = EObjectiveStatus.Completed;
                return true;
            }

            status = EObjectiveStatus.OnGoing;
            return true;
        }

        public override bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity)
        {
            // Other objective types fall back to the base class lookup.
            if (objective.ObjectiveType != _reestablishCommunications)
                return base.TryGetObjectiveEntity(objective, out entity);

            using (_flow.TacticMap.PoolPropModules(out List<CommunicationsTent> tents))
            {
                // The first tent that has a Destructible module becomes the entity. If no tent has
                // one, the method returns false with a default entity.
                foreach (var tent in tents)
                {
                    if (tent.TryGetModule(out Destructible destructible))
                    {
                        entity = destructible;
                        return true;
                    }
                }
            }

            entity = default;
            return false;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            if (objective.ObjectiveType != _reestablishCommunications)
            {
                formattedText = default;
                return false;
            }

            TurnsVar.Value = objective.GetValue(_turnsCount);
            _localizedDescription[_turnsDescription.SmartKey] = TurnsVar;

            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = default;

            // No details are given before the flow has started. Afterwards the text shows both the
            // total turns and the remaining turns from the context.
            if (_flow.HasStarted == false || objective.ObjectiveType != _reestablishCommunications)
                return false;

            var turns = objective.GetValue(_turnsCount);
            TurnsVar.Value = turns;
            TurnsLeftVar.Value = context.RemainingTurns;

            _localizedDetails[_turnsDescription.SmartKey] = TurnsVar;
            _localizedDetails[_turnsLeftDescription.SmartKey] = TurnsLeftVar;

            details = _localizedDetails.GetLocalizedString();
            return true;
        }

        /// <summary>
        /// Looks only at the first tent in the pooled list. A null or empty list counts as no tent
        /// alive.
        /// </summary>
        private bool HasTentAlive()
        {
            using (_flow.TacticMap.PoolPropModules(out List<CommunicationsTent> tents))
            {
                if (tents.IsNullOrEmpty())
                    return false;

                var tent = tents[0];
                // If the tent is no longer active or can't be destroyed it means it was destroyed
                if ((tent.Active == false) || (tent.TryGetModule(out Destructible destructible) == false) || (destructible.Alive == false))
                    return false;

                return true;
            }
        }
    }
}

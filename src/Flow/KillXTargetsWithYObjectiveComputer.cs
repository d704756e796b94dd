/*
 * Runs a mission objective in which one player unit must kill a number of targets, and also
 * chooses enemies and labels target nodes for it. TryFormat chooses the unit and stores its sheet
 * in Pick, and GetObjectivesCount finds that sheet in the player party to count its target kills,
 * so the unit lookups rely on TryFormat having run first. The required count is the objective's
 * characteristic plus a difficulty offset when the first room difficulty matches.
 * PickAndFillRandomTargets draws that many enemies into a pick list, and TryFillFeedbacks labels
 * each living target's node. TryEvaluate fails once the last room has fewer living targets than
 * kills still needed.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Rentetor.Tools.Localization;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class KillXTargetsWithYObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;

        [SerializeField] private MissionObjectiveType _objectiveType;

        [SerializeField] private Characteristic _enemiesToKillCount;
        [SerializeField] private UnitsTrackedData _unitsData;

        [Header("Difficulty")]
        [SerializeField] private int _difficultyObjectiveOffset = 1;
        [SerializeField] private RoomProfileDifficulty _difficult;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescription;

        [SerializeField] private LocalizedStringHandler _localizedDetails;

        [SerializeField] private LocalizeVariableDescription _character;
        [SerializeField] private LocalizeVariableDescription _remainingDescription;
        [SerializeField] private LocalizeVariableDescription _countDescription;
        /// <summary>
        /// Text placed on every living target's node by TryFillFeedbacks.
        /// </summary>
        [SerializeField] private LocalizedStringHandler _localizedFeedback;
        
        private StringVariable _unitVar;
        private IntVariable _remainingVar;
        private IntVariable _countVar;

        private StringVariable UnitVar => _unitVar ??= new StringVariable();
        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();

        
        /// <summary>
        /// Sheet of the unit chosen by the latest TryFormat call; each call replaces it.
        /// </summary>
        CharacterSheet Pick { get; set; }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            formattedText = null;
            if (objective.ObjectiveType != _objectiveType)
            {
                return false;
            }
            
            // The required count includes the difficulty offset, matching the count used by
            // GetObjectivesCount.
            int count = objective.GetValue(_enemiesToKillCount) + RoomProfileOffset();
            
            CharacterSheet unit = GetUnit(context);
            // Stored before the null check, so a null result also replaces any earlier pick.
            Pick = unit;
            if (unit.IsNull())
            {
                return false;
            }

            UnitVar.Value = unit.LocalizedDisplayName.GetLocalizedString();
            CountVar.Value = count;
            
            _localizedDescription[_character.SmartKey] = UnitVar;
            _localizedDescription[_countDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();

            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            if (!_flow.HasStarted || objective.ObjectiveType != _objectiveType)
                return false;

            GetObjectivesCount(objective, out var pieroInstance, out int objectiveCount, out int remaining);
            if (pieroInstance.IsNull())
            {
                return false;
            }
                
            UnitVar.Value = pieroInstance.Sheet.LocalizedDisplayName.GetLocalizedString();
                
            RemainingVar.Value = remaining;
            CountVar.Value = objectiveCount;
            
            _localizedDetails[_character.SmartKey] = UnitVar;
            _localizedDetails[_remainingDescription.SmartKey] = RemainingVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();

            return true;
        }

        public override bool TryFillFeedbacks(MissionObjective objective, Dictionary<Node, string> feedbacks)
        {
            if (objective.ObjectiveType != _objectiveType)
                return false;

            // The handle returned by PoolTargetsAlive is disposed when this block ends, after
            // every target's node has been filled.
            using (_flow.TacticMap.PoolTargetsAlive(out var targets))
            {
                // The text is resolved once and shared by all targets; two targets on the same
                // node simply write the same entry.
                var feedback = _localizedFeedback.GetLocalizedString();
                foreach (var target in targets)
                {
                    feedbacks[target.CurrentNode] = feedback;
                }

                return true;
            }
        }

        public void PickAndFillRandomTargets(List<CharacterInstance> allEnemies, List<CharacterInstance> picks)
        {
            // Without an objective of this type nothing is picked, and picks is left untouched by
            // this method.
            if (!_flow.Objectives.TryGetObjectiveOfType(_objectiveType, out var objective))
                return;

            // objectiveCount is computed before the unit lookup, so it holds here even when no
            // unit has been picked yet.
            GetObjectivesCount(objective, out var targetInstance, out var objectiveCount, out var remaining);
            // For example, a value of 3 with a matching difficulty offset of 1 asks for 4 picks
            // from allEnemies.
            allEnemies.FillRandoms(objectiveCount, picks);
        }

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _objectiveType)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            bool procced = GetObjectivesCount(objective, out var targetInstance, out _, out var remaining);
            // With no party unit for Pick, nothing can be judged yet, so the status stays OnGoing
            // while the call still counts as handled.
            if (targetInstance.IsNull())
            {
                status = EObjectiveStatus.OnGoing;
                return true;
            }

            if (!procced)
            {
                status = EObjectiveStatus.Failed;
            }
            else if (remaining <= 0)
            {
                status = EObjectiveStatus.Completed;
            }
            else
            {
                status = EObjectiveStatus.OnGoing;
            }
            

            return true;
        }

        /// <summary>
        /// Returns false when no party unit matches Pick, or when in the last room fewer targets
        /// are alive than kills remain. objectiveCount is assigned first so callers can use it
        /// either way.
        /// </summary>
        private bool GetObjectivesCount(MissionObjective objective, out CharacterInstance unit, out int objectiveCount, out int remaining)
        {
            objectiveCount = objective.GetValue(_enemiesToKillCount);
            objectiveCount += RoomProfileOffset();
            
            unit = GetUnitInstance();
            
            if (unit.IsNull())
            {
                remaining = 0;
                return false;
            }

            // Only target kills credited to the picked unit count toward the objective.
            int killed = _unitsData.KilledTargets(unit);
            remaining = objectiveCount - killed;
            remaining = Mathf.Max(remaining, 0);

            if (_flow.HasNextRoom())
            {
                return true;
            }
            
            // Example: 4 needed and 2 target kills leave 2. With one target alive, 1 >= 2 is
            // false, so TryEvaluate reports Failed.
            return _flow.TacticMap.CountTargetsAlive() >= remaining;
        }

        private int RoomProfileOffset()
        {
            // The offset applies only when the first room difficulty can be read and equals
            // _difficult; otherwise it is 0.
            return _flow.TacticMap.TryGetFirstRoomDifficulty(out var roomDifficulty) && roomDifficulty == _difficult
                ? _difficultyObjectiveOffset
                : 0;
        }
        
        private CharacterSheet GetUnit(ObjectivesFormattingContext context)
        {
            return context.GetRandomPlayer();
        }
        
        private CharacterInstance GetUnitInstance()
        {
            _playerParty.TryGetUnit(Pick, out var instance);
            return instance;
        }
    }
}

/*
 * Runs a mission objective in which one player unit must itself kill a number of enemies.
 * TryFormat picks that unit from the formatting context and stores its sheet in Pick, and
 * GetObjectivesCount later looks the same sheet up in the player party, so evaluation and details
 * rely on TryFormat having run first. The required count is the objective's characteristic plus a
 * difficulty offset when the first room's difficulty matches the configured one. Evaluation
 * completes once that unit's frags reach the count. It fails once the last room holds fewer
 * enemies than kills still needed.
 */
using System.Runtime.CompilerServices;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.Localization;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class KillXEnemiesWithYObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterParty _enemyParty;

        [SerializeField] private MissionObjectiveType _objectiveType;


        [SerializeField] private Characteristic _enemiesToKillCount;
        [SerializeField] private UnitsTrackedData _unitsData;

        /// <summary>
        /// This offset is added to the required count only when the first room difficulty equals
        /// _difficult; see RoomProfileOffset.
        /// </summary>
        [Header("Difficulty")]
        [SerializeField] private int _difficultyObjectiveOffset = 1;
        [SerializeField] private RoomProfileDifficulty _difficult;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescription;

        [SerializeField] private LocalizedStringHandler _localizedDetails;

        [SerializeField] private LocalizeVariableDescription _character;
        [SerializeField] private LocalizeVariableDescription _remainingDescription;
        [SerializeField] private LocalizeVariableDescription _countDescription;
        
        
        
        private StringVariable _unitVar;
        private IntVariable _remainingVar;
        private IntVariable _countVar;

        private StringVariable UnitVar => _unitVar ??= new StringVariable();
        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();

        
        /// <summary>
        /// Sheet of the unit chosen by the latest TryFormat call; each call overwrites it with
        /// whatever the context returns.
        /// </summary>
        CharacterSheet Pick { get; set; }

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _objectiveType)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            bool procced = GetObjectivesCount(objective, out var pieroInstance, out _, out var remaining);
            // With no matching party unit the objective stays OnGoing, yet true is still returned
            // because this computer handles the type.
            if (pieroInstance.IsNull())
            {
                status = EObjectiveStatus.OnGoing;
                return true;
            }

            // procced is false here only when no next room remains and the enemy party holds fewer
            // instances than the kills still needed.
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

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            formattedText = null;
            if (objective.ObjectiveType != _objectiveType)
            {
                return false;
            }
            
            int count = objective.GetValue(_enemiesToKillCount) + RoomProfileOffset();
            
            CharacterSheet unit = GetUnit(context);
            // Pick is assigned before the null check, so a null result also replaces any earlier
            // pick.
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
                
            // The name is read from the sheet of the instance actually found in the party.
            UnitVar.Value = pieroInstance.Sheet.LocalizedDisplayName.GetLocalizedString();
                
            RemainingVar.Value = remaining;
            CountVar.Value = objectiveCount;
            
            _localizedDetails[_character.SmartKey] = UnitVar;
            _localizedDetails[_remainingDescription.SmartKey] = RemainingVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();

            return true;
        }

        /// <summary>
        /// Returns false when no party unit matches Pick, or when the remaining kills can no longer
        /// be reached. objectiveCount is assigned before the lookup, so it is valid either way.
        /// </summary>
        private bool GetObjectivesCount(MissionObjective objective, out CharacterInstance unit, out int objectiveCount, out int remaining)
        {
            objectiveCount = objective.GetValue(_enemiesToKillCount);
            // The required count includes the difficulty offset, as TryFormat shows too;
            // e.g. 3 with offset 1 needs 4 kills and the description says 4.
            objectiveCount += RoomProfileOffset();
            
            unit = GetUnitInstance();
            
            if (unit.IsNull())
            {
                remaining = 0;
                return false;
            }

            // Only frags credited to the picked unit count toward this objective.
            int killed = _unitsData.Frags(unit, false);
            remaining = objectiveCount - killed;
            remaining = Mathf.Max(remaining, 0);

            // While the flow has a next room, the shortfall check is skipped, so failure is only
            // possible in the last room.
            if (_flow.HasNextRoom())
            {
                return true;
            }
            
            // Example: 4 needed and 1 frag leaves remaining 3. With 2 enemy instances left, 2 >= 3
            // is false and TryEvaluate reports Failed.
            return _enemyParty.Instances.Count >= remaining;
        }

        private int RoomProfileOffset()
        {
            // Example: an objective value of 3, an offset of 1 and a matching first room
            // difficulty give 4. If the difficulty cannot be read or differs, the offset is 0.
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

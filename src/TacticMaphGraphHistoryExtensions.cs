/*
 * Extension methods through which the rest of the game reads and writes a graph's history. They
 * record paths and special actions, derive a state hash from the last entry, dump the log as text,
 * and undo the latest path or vehicle entry. The undo helpers take the newest entry, check that it
 * belongs to the unit or party, then call its log's Revert and CancelLastEntry, and broadcast the
 * path hash through one static callback shared by every graph. Turn-scoped queries walk the
 * entries backwards and stop at the latest NewTurn entry.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using System;
using System.Collections.Generic;
using System.Text;
using Rentetor.ValleLia.LevelBuilding;
using TacticMapHistory = Rentetor.ValleLia.TacticMap.TacticMapHistory;

namespace Rentetor.ValleLia.TacticMap
{
    public static class TacticMaphGraphHistoryExtensions
    {
        /// <summary>
        /// Static, so its listeners hear cancelled paths from any graph until they are removed.
        /// </summary>
        private static Action<int> _pathCanceledHashCode = null;

        internal static void SetupHistory(this TacticMapGraph tacticMap, ApplyVehicleBonuses applyVehicleBonus)
        {
            tacticMap.History.ApplyVehicleBonus = applyVehicleBonus;
        }

        public static void RecordMisc(this TacticMapGraph tacticMap) => tacticMap.History.RecordMisc();

        /// <summary>
        /// Returns 0 for a null map, the map's hash when there is no history, the history's hash
        /// when Last yields no entry, and otherwise the newest entry's hash. LogEntry does not
        /// override GetHashCode, so the value follows which entry object is last.
        /// </summary>
        public static int GetCurrentStateHashCode(this TacticMapGraph tacticMap)
        {
            if (tacticMap == null)
                return 0;

            if (tacticMap.History == null)
                return tacticMap.GetHashCode();

            var lastEntry = tacticMap.History.Entries.Last();

            if (lastEntry == null)
                return tacticMap.History.GetHashCode();

            return lastEntry.GetHashCode();
        }

        #region LOG_OUTS
        public static void AppendHistoryLogs(this TacticMapGraph graph, StringBuilder builder)
        {
            if (graph == null || graph.History == null)
                return;

            foreach (var entry in graph.History.Entries)
                builder.AppendLine(entry.ToString());
        }

        #region CANCEL MOVEMENT
        /// <summary>
        /// Only the unit's own newest entry is undone. Vehicle entries are checked first because
        /// they carry no PathLog; attack, special action and other entries return false.
        /// </summary>
        public static bool TryCancelLatestMovement(this TacticMapGraph tacticMap, CharacterInstance unit)
        {
            TacticMapHistory history = tacticMap.History;
            var entry = history.Entries.Last();
            if (entry == null || entry.Owner != unit.UniqueId)
                return false;

            if (entry.Vehicle is {} vehicleLog)
            {
                vehicleLog.Revert(unit, history.ApplyVehicleBonus);
                history.CancelLastEntry();
                return true;
            }

            if (entry.Path is not {} pathLog)
                return false;

            // Reverted before the entry is removed, so history listeners see the restored unit
            // when they are notified.
            pathLog.Revert(unit);
            history.CancelLastEntry();
            _pathCanceledHashCode?.Invoke(pathLog.HashCode);
            return true;
        }

        /// <summary>
        /// Like TryCancelLatestMovement, but the unit is looked up in the party by the entry's
        /// owner id. Vehicle entries are undone before the unselectable check, so a unit listed
        /// there can still leave or re-enter a vehicle.
        /// </summary>
        public static bool TryUndoLatestActionCancellable(this TacticMapGraph tacticMap, CharacterParty party, CharacterList unselectable)
        {
            TacticMapHistory history = tacticMap.History;
            var entry = history.Entries.Last();
            if (entry == null)
                return false;

            if (!party.TryGetInstance(entry.Owner, out var unit))
                return false;

            if (entry.Vehicle is {} vehicleLog)
            {
                vehicleLog.Revert(unit, history.ApplyVehicleBonus);
                history.CancelLastEntry();
                return true;
            }

            if (!IsCancelableAction(entry, party, unselectable))
                return false;

            if (entry.Path is not {} pathLog)
                return false;

            // Here the entry is removed before the revert, so history listeners are notified while
            // the unit still shows its post-move state.
            history.CancelLastEntry();
            pathLog.Revert(unit);

            _pathCanceledHashCode?.Invoke(pathLog.HashCode);
            return true;
        }
        
        public static bool IsLatestActionCancellable(this TacticMapGraph tacticMap)
            => IsCancelableAction(tacticMap.History.Entries.Last());

        public static bool IsLatestActionCancellable(this TacticMapGraph tacticMap, CharacterParty party, CharacterList unselectable)
            => IsCancelableAction(tacticMap.History.Entries.Last(), party, unselectable);

        public static void ListenCanceledMovement(this TacticMapGraph tacticMap, Action<int> callback, bool toggle)
        {
            // Removing first keeps a callback from being added twice when it is toggled on
            // repeatedly.
            _pathCanceledHashCode -= callback;

            if (toggle)
                _pathCanceledHashCode += callback;
        }

        public static bool HasCancelLastMovement(this TacticMapGraph tacticMap)
            => tacticMap.History.HasCancelTheLastEntry;

        public static void RecordPath(this TacticMapGraph tacticMap, PathContext path) => tacticMap.History.Record(path);

        /// <summary>
        /// Collects the unbroken run of cancellable entries going back from the newest. Example: a
        /// log of move A, attack A, move B, move A (oldest first) yields the last move A and then
        /// move B, stopping at the attack.
        /// </summary>
        internal static void FillCancelableEntries(this TacticMapGraph tacticMap, CharacterParty party,
            CharacterList unselectable, List<TacticMapHistory.LogEntry> entries)
        {
            var history = tacticMap.History;
            var advIndex = history.Entries.Count - 1;
            for (; advIndex >= 0; advIndex--)
            {
                var entry = history.Entries[advIndex];
                if (!IsCancelableAction(entry, party, unselectable))
                    return;
                
                entries.Add(entry);
            }
        }

        /// <summary>
        /// An entry is cancellable when it is a path or vehicle record whose owner is in the party
        /// and whose sheet is not in the unselectable list; a null list excludes nobody.
        /// </summary>
        private static bool IsCancelableAction(TacticMapHistory.LogEntry entry, CharacterParty party,
                                               CharacterList unselectable)
        {
            if(!IsCancelableAction(entry))
                return false;
            
            if(!party.TryGetInstance(entry.Owner, out var instance))
                return false;
            
            return unselectable.IsNull() || !unselectable.Contains(instance.Sheet);
        }

        /// <summary>
        /// Only entries carrying a vehicle or path log can be reverted.
        /// </summary>
        private static bool IsCancelableAction(TacticMapHistory.LogEntry entry)
        {
            if (entry == null)
                return false;
            
            if(entry.Vehicle is not null)
                return true;

            return entry.Path is not null;
        }

        /// <summary>
        /// Scans this turn's entries newest first. Exiting is allowed when the unit's latest use of
        /// this vehicle is entering it; a move or attack made from the vehicle that comes first
        /// blocks the exit. Reaching the turn start or the start of the log allows it. Example:
        /// entering then moving gives false; entering alone gives true.
        /// </summary>
        internal static bool CanExitVehicle(this TacticMapGraph tacticMap, CharacterInstance unit)
        {
            VehicleInstance vehicle = unit.Vehicle;
            if (vehicle.IsNull())
                return false;

            TacticMapHistory history = tacticMap.History;

            for (int i = history.Entries.Count - 1; i >= 0; i--)
            {
                var entry = history.Entries[i];
                if (entry.LogType == TacticMapHistory.ELogType.NewTurn)
                    return true;

                if (entry.Owner != unit.UniqueId)
                    continue;


                if (entry.Vehicle is {} vehicleLog &&
                    vehicleLog.Vehicle == vehicle &&
                    vehicleLog.IsEntering)
                {
                    return true;
                }

                // PathLog and AttackLog store the vehicle held at record time, so a move or attack
                // made from inside this vehicle counts as using it.
                if (entry.Path is {} pathLog && pathLog.Vehicle == vehicle)
                    return false;

                if (entry.Attack is {} attackLog && attackLog.Vehicle == vehicle)
                    return false;
            }

            return true;
        }

        #region SPECIAL CASES
        #region AFTER IMAGE
        /// <summary>
        /// Attaches after-image data to the unit's newest entry only when that entry is a plain
        /// path, so a later Revert of that path can undo it.
        /// </summary>
        public static bool TrySetLatestPathAfterImage(this TacticMapGraph tacticMap, CharacterInstance unit, Status status, CharacterInstance afterImage, AfterImagePathPostProcessor postProcessor)
        {
            var entry = tacticMap.History.Entries.Last();
            if (entry == null || entry.Owner != unit.UniqueId)
                return false;

            if (entry.Vehicle != null)
                return false;

            if (entry.Path is not { } pathLog)
                return false;

            pathLog.SetAfterImage(status, afterImage, postProcessor);
            return true;
        }
        #endregion

        #region ELECTRIC MINE
        /// <summary>
        /// Same rule as the after-image case, storing the mine and status that Revert will restore.
        /// </summary>
        public static bool TrySetLatestPathFirstBoom(this TacticMapGraph tacticMap, CharacterInstance unit, Status status, ElectricMine mine)
        {
            var entry = tacticMap.History.Entries.Last();
            if (entry == null || entry.Owner != unit.UniqueId)
                return false;

            if (entry.Vehicle != null)
                return false;

            if (entry.Path is not { } pathLog)
                return false;
            pathLog.SetElectricMine(status, mine);

            return true;
        }
        #endregion

        #region MUMMY
        /// <summary>
        /// Same rule again, storing the status that RevertMummy gives back.
        /// </summary>
        public static bool TrySetLatestPathMummy(this TacticMapGraph tacticMap, CharacterInstance unit, Status status)
        {
            var entry = tacticMap.History.Entries.Last();
            if (entry == null || entry.Owner != unit.UniqueId)
                return false;

            if (entry.Vehicle != null)
                return false;

            if (entry.Path is not { } pathLog)
                return false;

            pathLog.SetMummy(status);
            return true;
        }
        #endregion
        #endregion

        #region SPECIAL ACTIONS
        public static void RecordSpecialAction(this TacticMapGraph graph, SAContext context)
            => graph.History.Record(context);

        /// <summary>
        /// Looks back to the latest NewTurn entry for a special action by this unit; when no
        /// NewTurn has been recorded, the whole log is searched.
        /// </summary>
        public static bool HasUsedSpecialActionThisTurn(this TacticMapGraph graph, CharacterInstance unit)
        {
            var entries = graph.History.Entries;
            int i = entries.Count - 1;
            for (; i >= 0; i--)
            {
                var entry = entries[i];
                if (entry.LogType == TacticMapHistory.ELogType.NewTurn)
                    return false;

                if (entry.Owner != unit.UniqueId)
                    continue;

                if (entry.LogType != TacticMapHistory.ELogType.SpecialAction)
                    continue;

                return true;
            }

            return false;
        }

        #endregion
        #endregion
        #endregion
    }
}

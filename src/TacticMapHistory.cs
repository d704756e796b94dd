/*
 * Keeps an ordered log of tactic map events (moves, attacks, special actions, vehicle entries and
 * exits, room changes and new turns), along with the snapshots needed to roll back the latest
 * move. Each recording method wraps its input in a LogEntry and passes it to the private Record,
 * which appends it, clears the cancel flag and notifies subscribers; CancelLastEntry is the
 * matching removal step. PathLog and VehicleLog keep enough earlier state that the graph
 * extensions can restore a unit through their Revert methods. The entry list is created lazily on
 * first use.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using System;
using System.Collections.Generic;
using System.Text;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rentetor.ValleLia.TacticMap
{
    internal class TacticMapHistory : IUpdateable, IUpdateable<Action>
    {
        /// <summary>
        /// Multicast delegate combined and split by RegisterUpdateCallback; it is null while nobody
        /// listens, which CallUpdateCallback tolerates through its null-conditional call.
        /// </summary>
        private Action _onUpdateCallback = null;

        private List<LogEntry> _entries = null;

        /// <summary>
        /// Bonus applier handed to VehicleLog.Revert when a vehicle entry is undone; it is assigned
        /// from outside, so it stays null until that happens.
        /// </summary>
        internal ApplyVehicleBonuses ApplyVehicleBonus { get; set; } = null;

        /// <summary>
        /// Created on first access with room for 100 entries; entries keep record order, with the
        /// newest last.
        /// </summary>
        internal List<LogEntry> Entries => _entries ??= new List<LogEntry>(100);

        public int CurrentTurn { get; private set; } = 0;

        /// <summary>
        /// True right after CancelLastEntry and reset by any new record, so it tells whether the
        /// latest change to the log was an undo.
        /// </summary>
        internal bool HasCancelTheLastEntry { get; set; } = false;

        #region LOG_IN
        #region MOVEMENT
        internal void Record(PathContext path) => Record(new LogEntry(path));

        /// <summary>
        /// Logs a move that interacts with a prop. Marking it interactible and not bonus makes
        /// PathLog.Revert skip the movement point refund. Storing the prop and the path's graph
        /// lets the revert undo a trampoline on that graph.
        /// </summary>
        internal void Record(PathContext path, Prop prop)
        {
            var entry = new LogEntry(path);
            entry.Path.IsBonusMovement = false;
            entry.Path.IsInteractibleMovement = true;
            entry.Path.SetProp(prop);
            entry.Path._graph = path.Graph;
            Record(entry);
        }

        internal void Record(AttackContext attack) => Record(new LogEntry(attack));

        internal void Record(SAContext specialAction) => Record(new LogEntry(specialAction));

        /// <summary>
        /// Produces an entry whose Vehicle is set and whose Path stays null. Its LogType is still
        /// Path, so code that must tell vehicle entries apart checks Vehicle, not LogType.
        /// </summary>
        internal void Record(CharacterInstance owner, VehicleInstance vehicle, Node characterNode, bool isEntering)
            => Record(new LogEntry(owner, vehicle, characterNode, isEntering));

        internal void RecordRoomReveal(Room revealed) => Record(new LogEntry(revealed));

        /// <summary>
        /// A null room gives a null target, which ToString then leaves out.
        /// </summary>
        internal void RecordRoomRemoved(Room removed) => Record(new LogEntry(removed?.name));

        /// <summary>
        /// The turn counter is updated before the entry is added, so subscribers notified by Record
        /// already read the new turn.
        /// </summary>
        internal void RecordNewTurn(int turnsCount)
        {
            CurrentTurn = turnsCount;
            Record(new LogEntry(turnsCount));
        }

        internal void RecordMisc() => Record(new LogEntry());
        #endregion

        #region CANCEL ENTRIES

        /// <summary>
        /// Raises the cancel flag after dropping the entry and notifies subscribers. It touches no
        /// unit state, so callers revert the entry's log themselves.
        /// </summary>
        internal void CancelLastEntry()
        {
            Entries.RemoveLast();
            HasCancelTheLastEntry = true;
            CallUpdateCallback();
        }
        #endregion
        #endregion

        #region LOG_OUT
        #region MEMORY
        #region IUpdateable IMPLEMENTATION
        /// <summary>
        /// Adds the callback when toggle is true and removes it otherwise; removing a callback that
        /// was never added leaves the delegate unchanged.
        /// </summary>
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
                _onUpdateCallback += callback;
            else
                _onUpdateCallback -= callback;
        }

        public void CallUpdateCallback() => _onUpdateCallback?.Invoke();
        #endregion

        /// <summary>
        /// Common route for every new entry: append at the end, clear the flag set by
        /// CancelLastEntry, then notify listeners such as the history view.
        /// </summary>
        private void Record(LogEntry entry)
        {
            Entries.Add(entry);
            HasCancelTheLastEntry = false;
            CallUpdateCallback();
        }
        #endregion
        #endregion

        #region SUB-TYPES
        internal enum ELogType
        {
            Path,
            Attack,
            NewTurn,
            RoomReveal,
            RoomRemoved,
            Misc,
            Vehicle,
            SpecialAction
        }

        /// <summary>
        /// One history record: who acted (Owner, a unique id), the kind of event, an optional
        /// readable target, and at most one detail log that undo and turn queries inspect.
        /// </summary>
        internal class LogEntry
        {
            internal ELogType LogType { get; private set; }

            internal string Owner { get; private set; }

            internal AttackLog Attack { get; private set; } = null;
            internal PathLog Path { get; private set; } = null;
            internal VehicleLog Vehicle { get; private set; } = null;

            /// <summary>
            /// Read only by ToString; the constructors fill it with a readable form of what the
            /// event concerned.
            /// </summary>
            private string Target { get; set; }

            internal LogEntry(AttackContext attack)
            {
                Owner = attack.Attacker.UniqueId;
                Attack = new AttackLog(attack);
                LogType = ELogType.Attack;

                Target = attack.Pivot.ToString();
            }

            internal LogEntry(PathContext path)
            {
                Owner = path.Owner.UniqueId;
                Path = new PathLog(path);

                LogType = ELogType.Path;
                Target = path.Target.ToString();
            }

            /// <summary>
            /// Special actions keep only the owner, with no target or detail log, so ToString shows
            /// owner and type alone.
            /// </summary>
            internal LogEntry(SAContext attack)
            {
                Owner = attack.user.UniqueId;

                LogType = ELogType.SpecialAction;
            }

            internal LogEntry(CharacterInstance owner, VehicleInstance vehicle, Node characterNode, bool isEntering)
            {
                Owner = owner.UniqueId;
                Vehicle = new VehicleLog(vehicle, characterNode, isEntering);
                LogType = ELogType.Path;
                Target = vehicle.ToString();
            }

            /// <summary>
            /// Room entries have no owner, so ToString prints "None" in the owner column.
            /// </summary>
            internal LogEntry(Room revealeRoom)
            {
                LogType = ELogType.RoomReveal;
                Target = revealeRoom.name;
            }

            internal LogEntry(string removededRoom)
            {
                LogType = ELogType.RoomRemoved;
                Target = removededRoom;
            }

            internal LogEntry(int turnsCount)
            {
                LogType = ELogType.NewTurn;
                Target = turnsCount.ToCulture();
            }

            internal LogEntry() => LogType = ELogType.Misc;

            /// <summary>
            /// Builds one tab-separated line: the owner or "None", then the log type, then the
            /// target when present. For example, removing a null room gives "None\t| RoomRemoved".
            /// The builder is taken from a pool and released when the using block ends.
            /// </summary>
            public override string ToString()
            {
                using (PoolableStringBuilder.Pool(out StringBuilder builder))
                {
                    if (!Owner.IsNullOrEmpty())
                        builder.Append(Owner);
                    else
                        builder.Append("None");

                    builder.Append($"\t| {LogType}");

                    if (!Target.IsNullOrEmpty())
                        builder.Append("\t| " + Target);
                    return builder.ToString();
                }
            }
        }

        /// <summary>
        /// Snapshot of an attack: the attacker's vehicle at that moment and the ids of the targets
        /// returned by the ActualOnly filter.
        /// </summary>
        internal class AttackLog
        {
            internal string Attacker { get; private set; }

            internal VehicleInstance Vehicle { get; private set; }

            internal List<TargetLog> Targets { get; private set; }

            internal AttackLog(AttackContext attack)
            {
                // Stored so that CanExitVehicle can tell this vehicle was used for an attack
                // during the turn.
                Vehicle = attack.Attacker.Vehicle;
                using PoolableList<Attack.Target> poolableList = PoolableList<Attack.Target>.Pool();
                // ConvertAll builds a new list, so Targets keeps no reference to the pooled list,
                // which is released when the constructor returns.
                attack.TargetsContext.FillTargets(poolableList.List, Attack.TargetsContext.ETargetFilter.ActualOnly);
                Targets = poolableList.List.ConvertAll(t => new TargetLog { target = t.UniqueId });
            }
        }

        internal class TargetLog
        {
            internal string target;
            internal int damage;
        }

        /// <summary>
        /// Snapshot taken when a move is recorded, plus optional side effects attached afterwards,
        /// from which Revert rebuilds the unit's state before the move.
        /// </summary>
        internal class PathLog
        {
            /// <summary>
            /// Unit stats captured before the move; Revert restores each one by applying the
            /// difference from the current value.
            /// </summary>
            private int _fuel;
            private int _adrenaline;
            private int _surge;
            private int _hp;

            /// <summary>
            /// The side-effect records start as default structs with null fields, so each Revert
            /// helper does nothing unless its setter ran.
            /// </summary>
            private SAfterImage _afterImage = default;
            private SElectricMine _electricMine = default;
            private SMummy _mummy = default;

            private Prop _prop = null;

            /// <summary>
            /// The party is needed only to revive a unit that died during the move, and stays null
            /// unless SetPlayerParty is called. The graph is also set by the prop overload of
            /// Record for trampoline reverts.
            /// </summary>
            public CharacterParty _playerParty = null;
            public TacticMapGraph _graph = null;

            internal Node Origin { get; private set; }

            internal Node Destination { get; private set; }

            internal int Cost { get; private set; }

            internal int Bonus { get; private set; }

            internal bool IsBonusMovement { get; set; }

            internal bool IsInteractibleMovement { get; set; }

            internal int HashCode { get; private set; }

            internal VehicleInstance Vehicle { get; private set; }

            internal PathLog(PathContext path)
            {
                Vehicle = path.Owner.Vehicle;

                // Zero when the unit moves without a vehicle.
                _fuel = Vehicle?.CurrentFuel ?? 0;

                // Origin and destination are the first and last path nodes, so the path must hold
                // at least one node.
                Origin = path.path.Nodes[0];
                Destination = path.path.Nodes.Last();
                Cost = path.Cost;
                Bonus = path.Bonus;
                IsBonusMovement = path.IsBonusMovement;
                IsInteractibleMovement = false;
                _adrenaline = path.Owner.Adrenaline;
                _surge = path.Owner.Surge;
                // Hash of the path context, passed to cancelled-movement listeners so they can
                // match the undone path.
                HashCode = path.GetHashCode();
                _hp = path.Owner.HP;
            }

            /// <summary>
            /// Undoes side effects first, then movement cost, position, adrenaline, surge, vehicle
            /// seat and HP. The cost goes back to the vehicle when one was used, through
            /// RevertBonusMovement for bonus moves, and onto the unit's own points for other
            /// non-interactible moves; interactible moves refund nothing.
            /// </summary>
            internal void Revert(CharacterInstance unit)
            {
                RevertAfterImage(unit);
                RevertElectricMine(unit);
                RevertMummy(unit);
                RevertTrampoline();

                if (Vehicle != null)
                {
                    Vehicle.RestoreMovement(Cost, _fuel);
                    Vehicle.SetNode(Origin);
                }
                else if (IsBonusMovement)
                    unit.RevertBonusMovement();
                else if (!IsInteractibleMovement)
                {
                    // Example: the unit had 5 points, the move cost 3 and it now has 2; 2 + 3
                    // gives back 5. The minimum of 1 is passed alongside.
                    int minimum = 1;
                    int baseMovementPoints = unit.MovementPoints + Cost;
                    unit.SetMovementPoints(minimum, baseMovementPoints);
                }

                // Runs in every branch, including after the vehicle was moved, so the unit itself
                // stands on the origin.
                unit.SetNode(Origin);

                // Example: 4 adrenaline before the move and 7 now gives -3, bringing it back to 4.
                // Surge below works the same way.
                int diffAdrenaline = _adrenaline - unit.Adrenaline;
                unit.AddAdrenaline(diffAdrenaline);

                int diffSurge = _surge - unit.Surge;
                unit.AddSurge(diffSurge);

                // Puts the unit back into the vehicle it used if it is no longer inside.
                if (Vehicle != null && unit.Vehicle != Vehicle)
                    unit.EnterImmediate(Vehicle);

                // HP is healed by the difference. If the unit was dead before the heal, its view,
                // shadow, game object and idle animation are restored, and the player party
                // revives it on the stored graph when a party was set.
                if (unit.HP != _hp)
                {
                    bool wasDead = !unit.Alive;
                    int diffHp = _hp - unit.HP;
                    unit.Heal(diffHp, 1000);

                    if (wasDead)
                    {
                        unit.Show();
                        unit.View.HideShadow(false);
                        unit.SafeSetGameobjectActive(true);
                        unit.PlayIdle();

                        if (_playerParty.IsNotNull())
                            _playerParty.ReviveCharacter(unit, _graph, true);
                    }
                }
            }

            internal void SetPlayerParty(TacticMapGraph graph, CharacterParty playerParty)
            {
                _graph = graph;
                _playerParty = playerParty;
            }

            /// <summary>
            /// Called after a move spawns an after-image, so that Revert can give back the status,
            /// kill the image and lower the spawn count.
            /// </summary>
            internal void SetAfterImage(Status status, CharacterInstance afterImage, AfterImagePathPostProcessor afterImagePathPostProcessor)
            {
                _afterImage.status = status;
                _afterImage.instance = afterImage;
                _afterImage.pathPostProcessor = afterImagePathPostProcessor;
            }

            /// <summary>
            /// Lets Revert give the status back and deactivate the mine triggered by the move.
            /// </summary>
            internal void SetElectricMine(Status status, ElectricMine mine)
            {
                _electricMine.status = status;
                _electricMine.mine = mine;
            }

            internal void SetMummy(Status mummy) => _mummy.status = mummy;

            internal void SetProp(Prop prop) => _prop = prop;


            /// <summary>
            /// The status is re-added only when the unit lacks it, avoiding a duplicate.
            /// </summary>
            private void RevertAfterImage(CharacterInstance unit)
            {
                if (_afterImage.status.IsNotNull() && !unit.HasStatus(_afterImage.status))
                    unit.AddStatus(_afterImage.status, true);

                if (_afterImage.instance.IsNotNull())
                    _afterImage.instance.KillImmediate(true);

                if (_afterImage.pathPostProcessor.IsNotNull())
                    _afterImage.pathPostProcessor.DecreaseSpawnsThisTurn();
            }

            /// <summary>
            /// Unlike the after-image case, the status is added without checking whether the unit
            /// already has it.
            /// </summary>
            private void RevertElectricMine(CharacterInstance unit)
            {
                if (_electricMine.status.IsNotNull())
                    unit.AddStatus(_electricMine.status, true);

                if (_electricMine.mine != null)
                    _electricMine.mine.DeactivateProp();
            }

            /// <summary>
            /// Needs the prop and graph stored by the prop overload of Record; other moves have no
            /// prop and skip this.
            /// </summary>
            private void RevertTrampoline()
            {
                if (_prop != null && _prop.TryGetModule(out Trampoline trampoline))
                    trampoline.Revert(_graph);
            }

            /// <summary>
            /// After the status is given back, the view's animation override and facing are reset
            /// to the current direction and the first valid weapon is equipped again.
            /// </summary>
            private void RevertMummy(CharacterInstance unit)
            {
                if (_mummy.status.IsNotNull())
                {
                    unit.AddStatus(_mummy.status, false);
                    unit.View.ClearAnimationOverride(unit.CurrentDirection);
                    unit.View.ResetDirection(unit.CurrentDirection);
                    unit.EquipFirstValidWeapon();
                }
            }

            private struct SAfterImage
            {
                public Status status;
                public CharacterInstance instance;
                public AfterImagePathPostProcessor pathPostProcessor;
            }

            private struct SElectricMine
            {
                public Status status;
                public ElectricMine mine;
            }

            private struct SMummy
            {
                public Status status;
            }
        }

        /// <summary>
        /// Snapshot of a vehicle entry or exit; CharacterNode is where the unit stood, and it is
        /// used to place the unit when an entry is undone.
        /// </summary>
        internal class VehicleLog
        {
            internal VehicleInstance Vehicle { get; private set; }

            internal Node CharacterNode { get; private set; }

            internal bool IsEntering { get; private set; }

            internal bool IsExiting => !IsEntering;

            internal VehicleLog(VehicleInstance vehicle, Node characterNode, bool isEntering)
            {
                Vehicle = vehicle;
                CharacterNode = characterNode;
                IsEntering = isEntering;
            }

            /// <summary>
            /// Reverses the recorded step: an exit is undone by entering again, and an entry by
            /// exiting and moving back to CharacterNode. Bonuses are set first, with IsExiting
            /// passed as the flag, which is true exactly when the unit is about to be put back in
            /// the vehicle.
            /// </summary>
            internal void Revert(CharacterInstance unit, ApplyVehicleBonuses vehicleBonuses)
            {
                vehicleBonuses.SetBonusesImmediate(unit, Vehicle, IsExiting);

                if (IsExiting)
                    unit.EnterImmediate(Vehicle);
                else
                {
                    unit.ExitImmediate(Vehicle, false);
                    unit.SetNode(CharacterNode);
                }
            }
        }
        #endregion
    }
}

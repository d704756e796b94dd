/*
 * Keeps a per-battle record of what units did and suffered: frags, killed targets, attacks and
 * damage, deaths and last hits, combo, power, special-action cost overrides, status transactions,
 * rewinds, bonus actions, spawn turns, moves and synchronized attacks. All of it lives in one
 * ExtraUnitsData object. Most records are stamped with the flow manager's current Turns value, and
 * the turn-scoped queries filter on that same value. Several recorders also write into the
 * character stat table through AddStat and raise update callbacks. Clear, Save and Restore replace
 * or expose the whole data object at once.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Difficulty;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Stats;
using UnityEngine;
using Status = Rentetor.ValleLia.TacticMap.Status;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    [CreateAssetMenu(fileName = "UnitsTrackedData", menuName = "ValleLia/TacticMap/Characters/UnitsTrackedData")]
    public class UnitsTrackedData : RentetorScriptableObject, ILockableUpdateable
    {
        /// <summary>
        /// Supplies the current turn number, Turns, which stamps and filters most records. It also
        /// supplies the tactic map that GetStatusSource uses to turn stored unit ids back into
        /// characters.
        /// </summary>
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] CharacterStatTable _stats;
        /// <summary>
        /// These statistics are updated alongside the records: the KO stat on death and on revert,
        /// the sync stat on synchronized attacks, and the frag stat in RecordFrags.
        /// </summary>
        [SerializeField] Statistic _koStat;
        [SerializeField] Statistic _syncStat;
        [SerializeField] Statistic _fragStat;
        /// <summary>
        /// GetModifiedCost uses this table to scale a base special-action cost when no override
        /// applies.
        /// </summary>
        [SerializeField] PlayerDifficultyTable _difficultyTable;
        [SerializeField] RewindsDifficultyTable _rewindsDifficultyTable;

        /// <summary>
        /// Optional last adjustment in GetCost; it is skipped when not assigned.
        /// </summary>
        [SerializeField] Rentetor.ValleLia.TacticMap.SpecialActions.SpecialActionCostComputer _specialActionCostComputer;
        /// <summary>
        /// Holds all tracked state. Clear and Restore replace it as a whole, so every member reads
        /// it through this field at the time of the call.
        /// </summary>
        ExtraUnitsData Data = new ExtraUnitsData(0);
        /// <summary>
        /// Listeners managed by RegisterUpdateCallback; they are run by the explicit
        /// ILockableUpdateable.CallUpdateCallback.
        /// </summary>
        Action _onUpdatedCallback;
        /// <summary>
        /// While this is true, AddStatus and ConsumeStatus record nothing.
        /// </summary>
        bool LockedTransactions { get; set; }

        /// <summary>
        /// Stores the frags under the current turn and adds the same number to the unit's frag
        /// statistic.
        /// </summary>
        public void RecordFrags(CharacterInstance unit, int frags)
        {
            Data.AddFrags(unit, _flow.Turns, frags);
            AddStat(unit, _fragStat, frags);
        }
        public void RecordKilledTargets(CharacterInstance unit, int killedTargets)
        {
            Data.AddKilledTargets(unit, killedTargets);
        }
        public int KilledTargets(CharacterInstance unit)
        {
            return Data.KilledTargets(unit);
        }
        /// <summary>
        /// Counts only the current turn's frags, whereas TotalFrags sums over all turns.
        /// </summary>
        public int FragsThisTurn(CharacterInstance unit)
        {
            return Data.GetFrags(unit, _flow.Turns);
        }
        public int TotalFrags(CharacterInstance unit)
        {
            return Data.GetTotalFrags(unit);
        }
        /// <summary>
        /// Sums over every unit; the next overload keeps only the current turn.
        /// </summary>
        public int TotalFrags()
        {
            return Data.GetTotalFrags();
        }
        public int TotalFragsThisTurn()
        {
            return Data.GetTotalFrags(_flow.Turns);
        }
        #region Attack Data
        public bool TryGetAttackData(CharacterInstance unit, out UnitAttackTurnData data)
        {
            return Data.TryGetAttackData(unit, _flow.Turns, out data);
        }
        /// <summary>
        /// Rents a pooled list, fills it through FillAttacks and returns the handle that owns the
        /// list. Dispose the handle, as RecordHits does with its own pooled list, to give the list
        /// back.
        /// </summary>
        public PoolableList<UnitAttackTurnData> PoolAttacks(CharacterInstance unit, bool currentTurnOnly, out List<UnitAttackTurnData> attackDatas)
        {
            var returned = PoolableList<UnitAttackTurnData>.Pool(out attackDatas);
            FillAttacks(unit, currentTurnOnly, attackDatas);
            return returned;
        }
        /// <summary>
        /// Walks from turn 1, or from the current turn when currentTurnOnly is set, up to the
        /// current turn inclusive, and appends each turn that has a record. For example, with Turns
        /// = 3 and currentTurnOnly false it tries turns 1, 2 and 3. The list is not cleared first.
        /// </summary>
        public void FillAttacks(CharacterInstance unit, bool currentTurnOnly, List<UnitAttackTurnData> attackDatas)
        {
            var turnBegin = currentTurnOnly ? _flow.Turns : 1;
            for (int turn = turnBegin; turn <= _flow.Turns; turn++)
            {
                if (Data.TryGetAttackData(unit, turn, out var attackData))
                {
                    attackDatas.Add(attackData);
                }
            }
        }
        /// <summary>
        /// Appends only when the unit already has an attack record for the current turn; with none,
        /// both the attack and the enemy ids are dropped. The hit enemy ids are merged into the
        /// turn's distinct set, and a synchronized attack adds one to the sync statistic.
        /// </summary>
        public void AddAttack(CharacterInstance unit, UnitAttackData data, List<string> enemiesHit)
        {
            if (TryGetAttackData(unit, out UnitAttackTurnData attackTurnData))
            {
                attackTurnData.attacks.Add(data);
                attackTurnData.enemiesHitDistinct.AddRangeNotNullNoDuplicate(enemiesHit);
                if (data.synchronization)
                {
                    _ = AddStat(unit, _syncStat, 1);
                }
            }
        }
        #endregion
        #region Destructible tiles
        /// <summary>
        /// Records through the tile the prop holds; a null prop is ignored.
        /// </summary>
        public void RecordDestroyed(Props.Destructible destructible)
        {
            if (destructible != null)
            {
                RecordDestroyed(destructible.PropTile);
            }
        }
        /// <summary>
        /// Tiles are identified by object name, so tiles that share a name are counted together.
        /// Null or unnamed tiles are skipped.
        /// </summary>
        public void RecordDestroyed(LevelBuilding.MsTile destructible)
        {
            if (destructible.IsNotNull() && !destructible.name.IsNullOrEmpty())
            {
                Data.destroyedTiles.Add(destructible.name);
            }
        }

        /// <summary>
        /// Counts how often the tile's name appears in the destroyed list. For example, two
        /// recordings of the same tile name give 2, and a null or unnamed tile gives 0.
        /// </summary>
        public int CountDestroyed(LevelBuilding.MsTile destructible)
        {
            int count = 0;
            if (destructible.IsNull() || destructible.name.IsNullOrEmpty())
            {
                return 0;
            }
            var name = destructible.name;
            foreach (string destroyed in Data.destroyedTiles)
            {
                count += destroyed == name ? 1 : 0;
            }
            return count;
        }
        #endregion
        #region Damages
        /// <summary>
        /// Flattens every damage of every attack, across all units and all turns, into one pooled
        /// list.
        /// </summary>
        public PoolableList<SDamage> PoolAllDamages(out List<SDamage> damages)
        {
            var returned = PoolableList<SDamage>.Pool(out damages);
            foreach (var data in Data.entries)
            {
                foreach (UnitAttackTurnData turn in data.AttackDataPerTurn)
                {
                    foreach (UnitAttackData attack in turn.attacks)
                    {
                        damages.AddRange(attack.damages);
                    }
                }
            }
            return returned;
        }
        /// <summary>
        /// Keeps damage that enemy-party units dealt during the listed turns to player-party
        /// members who are not assists.
        /// </summary>
        public PoolableList<SDamage> PoolDamagesSufferedByPlayers(CharacterParty playerParty, CharacterParty enemyParty, List<int> turns, out List<SDamage> damages)
        {
            var returned = PoolableList<SDamage>.Pool(out damages);

            foreach (var data in Data.entries)
            {
                // Skips entries whose unit id is not in the enemy party.
                if (!enemyParty.TryGetInstance(data.unitId, out var unit)) { continue; }

                foreach (UnitAttackTurnData turn in data.AttackDataPerTurn)
                {
                    // Only the turns listed by the caller count, so an empty list yields nothing.
                    if (!turns.Contains(turn.turn)) { continue; }

                    foreach (UnitAttackData attack in turn.attacks)
                    {
                        foreach (SDamage damage in attack.damages)
                        {
                            var targetId = damage.target;
                            // The target id must resolve in the player party, and assists are
                            // excluded.
                            if (playerParty.TryGetInstance(targetId, out var _unit) &&
                                !playerParty.IsAssist(_unit))
                            {
                                damages.Add(damage);
                            }
                        }
                    }
                }
            }

            return returned;
        }
        /// <summary>
        /// Applies the same enemy and turn filters as the party version, but the damage must target
        /// this one player by unique id, and there is no assist check.
        /// </summary>
        public PoolableList<SDamage> PoolDamagesSufferedByPlayer(CharacterInstance player, CharacterParty enemyParty, List<int> turns, out List<SDamage> damages)
        {
            var returned = PoolableList<SDamage>.Pool(out damages);

            foreach (var data in Data.entries)
            {
                if (!enemyParty.TryGetInstance(data.unitId, out var unit)) { continue; }

                foreach (UnitAttackTurnData turn in data.AttackDataPerTurn)
                {
                    if (!turns.Contains(turn.turn)) { continue; }

                    foreach (UnitAttackData attack in turn.attacks)
                    {
                        foreach (SDamage damage in attack.damages)
                        {
                            if (damage.target == player.UniqueId)
                            {
                                damages.Add(damage);
                            }
                        }
                    }
                }
            }

            return returned;
        }
        #endregion
        #region Deaths
        /// <summary>
        /// Stores the death under the current turn and bumps the KO statistic, then notifies the
        /// unit's listeners and this object's listeners.
        /// </summary>
        public void IncrementDeathCount(CharacterInstance unit)
        {
            Data.IncrementDeathCount(unit, _flow.Turns);
            _ = AddStat(unit, _koStat, 1);
            unit.CallUpdateCallback();
            CallUpdateCallback();
        }
        /// <summary>
        /// Undoes a recorded death and takes one off the KO statistic, since AddStat passes the -1
        /// straight through.
        /// </summary>
        public void RevertDeath(CharacterInstance unit)
        {
            Data.RevertDeath(unit);
            _ = AddStat(unit, _koStat, -1);
            unit.CallUpdateCallback();
            CallUpdateCallback();
        }
        public int GetDeathCount(CharacterInstance unit)
        {
            return Data.GetDeathCount(unit);
        }

        public int TurnOfDeath(CharacterInstance unit)
        {
            return Data.GetTurnOfDeath(unit);
        }

        public int TurnOfLastHit(CharacterInstance unit)
        {
            return Data.GetTurnOfLastHit(unit);
        }
        /// <summary>
        /// Stamps the current turn as the last hit for every player character among the targets
        /// hit, including those the original attack reaches recursively. Targets that are not
        /// characters, or are not players, are left alone.
        /// </summary>
        public void RecordHits(AttackContext original)
        {
            using (original.PoolTargetsHitRecursive(out var targets))
            {
                foreach (var target in targets)
                {
                    if (target.TryGetCharacterTarget(out var hit) && hit.IsPlayer())
                    {
                        Data.SetTurnOfLastHit(hit, _flow.Turns);
                    }
                }
            }
        }
        #endregion
        #region COMBO
        /// <summary>
        /// Combo belongs to one unit at a time. Only the unit that Data.combo matches gains or
        /// spends it; calls for any other unit do nothing, not even the update callback.
        /// </summary>
        public void AddCombo(CharacterInstance unit, int combo)
        {
            if (Data.combo.Matches(unit))
            {
                Data.combo.totalCombo += combo;
                Data.combo.comboWonThisTurn += combo;
                unit.CallUpdateCallback();
            }
        }
        /// <summary>
        /// The total is clamped at zero, so 3 minus 5 consumed leaves 0. The amount won this turn
        /// is left as it was.
        /// </summary>
        public void ConsumeCombo(CharacterInstance unit, int consumed)
        {
            if (Data.combo.Matches(unit))
            {
                Data.combo.totalCombo -= consumed;
                Data.combo.totalCombo = Mathf.Max(Data.combo.totalCombo, 0);
                unit.CallUpdateCallback();
            }
        }
        public int CurrentCombo(CharacterInstance unit)
        {
            return !Data.combo.Matches(unit) ? 0 : Data.combo.totalCombo;
        }
        public int GetComboWonThisTurn(CharacterInstance unit)
        {
            return !Data.combo.Matches(unit) ? 0 : Data.combo.comboWonThisTurn;
        }
        /// <summary>
        /// Clears only the per-turn counter; the running total kept by AddCombo and ConsumeCombo
        /// stays.
        /// </summary>
        public void ResetComboWonThisTurn()
        {
            Data.combo.comboWonThisTurn = 0;
            CallUpdateCallback();
        }
        #endregion
        #region POWER
        /// <summary>
        /// Unlike ClearPower, this fires no update callback for the unit.
        /// </summary>
        public void SetPower(CharacterInstance unit, int power)
        {
            Data.SetPower(unit, power);
        }
        public int GetPower(CharacterInstance unit)
        {
            return Data.Power(unit);
        }
        internal void ClearPower(CharacterInstance unit)
        {
            Data.SetPower(unit, 0);
            unit.CallUpdateCallback();
        }
        #endregion
        #region SpecialActionsCost
        /// <summary>
        /// For an existing override, the cost is replaced and useCount is added to the uses left,
        /// whereas the unit overload below replaces the uses left. With no override, a new entry is
        /// created. The selected action's update runs either way.
        /// </summary>
        public void OverrideSpecialActionCost(SAContext context, int overridenCost, int useCount)
        {
            if (Data.TryGetSaCostOverride(context, out var overrideData))
            {
                overrideData.overridenCost = overridenCost;
                overrideData.useCount += useCount;
                Data.SetSaCostOverride(context.user, context.selectedSpecialAction, overrideData);
            }
            else
            {
                Data.specialActionCostOverrides.Add(new UnitSpecialActionOverrideCostData(context.user, context.selectedSpecialAction, overridenCost, useCount));
            }
            context.selectedSpecialAction.CallUpdate();
        }
        /// <summary>
        /// Sets the uses left outright. For example, an override with 2 uses left, overridden again
        /// with the default useCount of 1, ends with 1 use left.
        /// </summary>
        public void OverrideSpecialActionCost(CharacterInstance unit, SpecialActionProxy action, int overridenCost, int useCount = 1)
        {
            if (Data.TryGetSaCostOverride(unit, action, out var overrideData))
            {
                overrideData.overridenCost = overridenCost;
                overrideData.useCount = useCount;
                Data.SetSaCostOverride(unit, action, overrideData);
            }
            else
            {
                Data.specialActionCostOverrides.Add(new UnitSpecialActionOverrideCostData(unit, action, overridenCost, useCount));
            }
            action.CallUpdate();
        }
        public bool TryGetCostOverride(SAContext context, out int overridenCost)
        {
            return TryGetCostOverride(context.user, context.selectedSpecialAction, out overridenCost);
        }
        /// <summary>
        /// Reports -1 as the cost when the unit has no override for the action.
        /// </summary>
        public bool TryGetCostOverride(CharacterInstance unit, SpecialActionProxy specialAction, out int overridenCost)
        {
            if (Data.TryGetSaCostOverride(unit, specialAction, out var overrideData))
            {
                overridenCost = overrideData.overridenCost;
                return true;
            }
            overridenCost = -1;
            return false;
        }
        /// <summary>
        /// Spends one use of the unit's override for the action and removes the entry once the uses
        /// left reach zero or less. For example, 1 use goes to 0 and the entry is dropped. Actions
        /// without an override are untouched.
        /// </summary>
        public void Use(CharacterInstance unit, SpecialActionProxy specialAction)
        {
            if (Data.TryGetSaCostOverride(unit, specialAction, out var overrideData))
            {
                overrideData.useCount--;
                Data.SetSaCostOverride(unit, specialAction, overrideData);
                if (overrideData.useCount <= 0)
                {
                    _ = Data.specialActionCostOverrides.Remove(overrideData);
                }
            }
        }
        public int GetModifiedCost(int cost)
        {
            return _difficultyTable.GetModifiedCost(cost);
        }
        /// <summary>
        /// An override for the unit replaces the difficulty-scaled base cost entirely, and then the
        /// optional cost computer adjusts whichever value came out. For example, a base cost of 3
        /// with an override of 1 passes 1 to the computer. A null unit skips the override lookup
        /// but still reaches the computer.
        /// </summary>
        public int GetCost(CharacterInstance unit, SpecialActionProxy action, int baseCost)
        {
            int modified;
            if (unit.IsNotNull() && TryGetCostOverride(unit, action, out var overridenCost))
            {
                modified = overridenCost;
            }
            else
            {
                modified = GetModifiedCost(baseCost);
            }
            if (_specialActionCostComputer.IsNotNull())
            {
                modified = _specialActionCostComputer.GetModifiedCost(unit, modified);
            }
            return modified;
        }
        public void UseExtraCoin()
        {
            Data.extraCoins++;
            CallUpdateCallback();
        }
        public int ExtraCoinsCount()
        {
            return Data.extraCoins;
        }
        #endregion
        #region Status
        /// <summary>
        /// Appends an Add entry to the transaction history, which GetStatusSource reads from newest
        /// to oldest.
        /// </summary>
        public void AddStatus(CharacterInstance user, CharacterInstance target, Status status, int turn)
        {
            if (LockedTransactions) { return; }

            var transaction = new SStatusTransaction(user, target, status, turn, EStatusTransaction.Add);
            Data.statusTransactions.Add(transaction);
        }
        /// <summary>
        /// Resolves the source before logging the Consume entry, so the lookup still sees the Add
        /// entries that this consume closes off. While locked, user comes back null and nothing is
        /// logged.
        /// </summary>
        public void ConsumeStatus(CharacterInstance target, Status status, int turn, out CharacterInstance user)
        {
            if (LockedTransactions)
            {
                user = null;
                return;
            }

            user = GetStatusSource(target, status);
            SStatusTransaction transaction = new(user, target, status, turn, EStatusTransaction.Consume);
            Data.statusTransactions.Add(transaction);
        }
        public void LockStatusTransactions(bool locked)
        {
            LockedTransactions = locked;
        }
        public SLockTransactions LockStatusTransactionsScope()
        {
            return new SLockTransactions(this);
        }
        /// <summary>
        /// Because GetStatusSource falls back to the target, this is also true when unit is the
        /// target and no Add is recorded.
        /// </summary>
        public bool WasAddedBy(CharacterInstance unit, CharacterInstance target, Status status)
        {
            var invoker = GetStatusSource(target, status);
            return unit == invoker;
        }
        /// <summary>
        /// Because of that same fallback, any non-null target yields true even when no Add was
        /// recorded.
        /// </summary>
        public bool TryGetStatusSource(CharacterInstance target, Status status, out CharacterInstance invoker)
        {
            invoker = GetStatusSource(target, status);
            return invoker.IsNotNull();
        }
        public CharacterInstance GetStatusSource(CharacterInstance target, Status status)
        {
            return GetStatusSource(target, status, out _);
        }
        /// <summary>
        /// Scans the history from newest to oldest for entries on this target and status. Each Add
        /// overwrites the result, and the first non-Add entry stops the scan, so the result is the
        /// oldest Add after the latest non-Add entry. For example, Add by A on turn 1, Consume, Add
        /// by B on turn 3, Add by C on turn 4 gives B and turn 3.
        /// </summary>
        public CharacterInstance GetStatusSource(CharacterInstance target, Status status, out int turn)
        {
            CharacterInstance invoker = null;
            turn = -1;
            for (int i = Data.statusTransactions.Count - 1; i >= 0; i--)
            {
                SStatusTransaction transaction = Data.statusTransactions[i];
                if (transaction.target == target.UniqueId &&
                    transaction.status == status.UniqueId)
                {
                    if (transaction.type != EStatusTransaction.Add)
                    {
                        break;
                    }

                    _ = _flow.TacticMap.TryGetCharacter(transaction.user, out invoker);
                    turn = transaction.turn;
                }
            }

            // When no character was found, the target counts as its own source; turn stays -1 if
            // no Add matched.
            if (invoker.IsNull())
            {
                invoker = target;
            }
            return invoker;
        }
        public PoolableList<SStatusTransaction> PoolStatusTransactions(out List<SStatusTransaction> transactions)
        {
            return Data.statusTransactions.Pool(out transactions);
        }
        #endregion
        #region Rewinds
        public void SetupTurnStartBackup()
        {
            Data.TurnStart();
        }
        /// <summary>
        /// Counts one rewind, has the data clear what was recorded for the current turn, then
        /// notifies listeners.
        /// </summary>
        public void UseRewind()
        {
            Data.rewinds++;
            Data.ClearCurrentTurnData(_flow.Turns);
            CallUpdateCallback();
        }
        public int UsedRewindsCount()
        {
            return Data.rewinds;
        }
        /// <summary>
        /// The difficulty table works out, from the rewinds used so far, how many remain.
        /// </summary>
        public bool HasUsesLeft(out int remaining)
        {
            return _rewindsDifficultyTable.HasUsesLeft(UsedRewindsCount(), out remaining);
        }
        public void ClearRewinds()
        {
            Data.rewinds = 0;
            CallUpdateCallback();
        }
        #endregion
        #region Bonus actions
        /// <summary>
        /// A null target or ability is stored as a null id rather than rejected.
        /// </summary>
        public void AddBonusAction(CharacterInstance target, Abilities.Ability ability)
        {
            var turn = _flow.Turns;
            SBonusAction action = new()
            {
                unit = target?.UniqueId,
                turn = turn,
                ability = ability?.UniqueId
            };
            Data.bonusActions.Add(action);
        }
        public PoolableList<SBonusAction> PoolBonusActions(out List<SBonusAction> bonuses)
        {
            return Data.bonusActions.Pool(out bonuses);
        }
        #endregion
        #region Turn of spawn
        public void SetTurnOfSpawn(CharacterInstance unit)
        {
            Data.SetTurnOfSpawn(unit, _flow.Turns);
        }
        public int GetTurnOfSpawn(CharacterInstance unit)
        {
            return Data.GetTurnOfSpawn(unit);
        }
        #endregion
        #region Cherry + rider
        /// <summary>
        /// Unlike AddBonusAction, invoker and target must not be null, because their ids are read
        /// directly.
        /// </summary>
        public void RecordMove(CharacterInstance invoker, CharacterInstance target, int distance)
        {
            SSpecialActionMove move = new()
            {
                invoker = invoker.UniqueId,
                target = target.UniqueId,
                distanceMoved = distance,
                turn = _flow.Turns
            };
            Data.moves.Add(move);
        }
        public PoolableList<SSpecialActionMove> PoolUnitsMoved(out List<SSpecialActionMove> moved)
        {
            var returned = PoolableList<SSpecialActionMove>.Pool(out moved);
            foreach (var data in Data.moves)
            {
                if (data.turn == _flow.Turns)
                {
                    moved.Add(data);
                }
            }
            return returned;
        }
        public void RecordMovedInMine()
        {
            Data.enemiesMovedInMinesAOE++;
        }
        public int EnemiesMovedInMine => Data.enemiesMovedInMinesAOE;
        #endregion
        #region Ralf
        public void RecordRalfAchievement()
        {
            Data.ralfAchievement++;
        }
        public int RalfAchievement => Data.ralfAchievement;
        #endregion
        #region Synchronizations
        /// <summary>
        /// Stores one entry for each attack with two or more attackers, counted recursively through
        /// the original attack; a single attacker records nothing. The syncs list is created on
        /// first use with capacity 100, so data that never recorded a sync may hold null here.
        /// </summary>
        public void RecordSyncs(AttackContext original)
        {
            using (original.PoolAttackersRecursive(out var attackers))
            {
                if (attackers.Count <= 1)
                {
                    return;
                }

                List<string> unitIds = new(attackers.Count);
                foreach (var attacer in attackers)
                {
                    unitIds.Add(attacer.UniqueId);
                }

                SSync sync = new()
                {
                    turn = _flow.Turns,
                    attackers = unitIds
                };
                Data.syncs ??= new List<SSync>(100);
                Data.syncs.Add(sync);
            }
        }
        /// <summary>
        /// Checks for null because RecordSyncs creates the list only on first use.
        /// </summary>
        public PoolableList<SSync> PoolSyncsThisTurn(out List<SSync> syncs)
        {
            var returned = PoolableList<SSync>.Pool(out syncs);
            if (Data.syncs != null)
            {
                foreach (var sync in Data.syncs)
                {
                    if (sync.turn == _flow.Turns)
                    {
                        syncs.Add(sync);
                    }
                }
            }
            return returned;
        }
        #endregion
        public void Clear()
        {
            Data = new ExtraUnitsData(0);
            CallUpdateCallback();
        }
        public ExtraUnitsData Save()
        {
            return Data;
        }
        /// <summary>
        /// Adopts the given data as it is, then notifies listeners.
        /// </summary>
        public void Restore(ExtraUnitsData data)
        {
            Data = data;
            CallUpdateCallback();
        }
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }
        /// <summary>
        /// Goes through TryCallUpdateCallbackOrDelay rather than invoking listeners directly; the
        /// listeners themselves run in the explicit interface method below.
        /// </summary>
        public void CallUpdateCallback()
        {
            this.TryCallUpdateCallbackOrDelay();
        }
        void ILockableUpdateable.CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }
        /// <summary>
        /// Adds value to the unit's sheet in the stat table and returns the table's result. When
        /// the unit or its sheet is missing, nothing is written and value is returned unchanged.
        /// Every caller ignores the result.
        /// </summary>
        int AddStat(CharacterInstance unit, Statistic stat, int value)
        {
            var sheet = unit.Safe()?.Sheet;
            return sheet.IsNull() ? value : _stats.AddStat(sheet, stat, value);
        }
    }
}

/*
 * Keeps per-unit battle statistics (frags per turn, deaths, kills, power, spawn and hit turns,
 * attack records) together with special action cost overrides, destroyed tiles, status
 * transactions, bonus actions, syncs and special action moves, and can snapshot and restore them
 * for turn undo. Because UnitData is a struct, each per-unit mutator fetches a copy through
 * GetOrCreateUnitData, changes it and writes it back with SetUnitData. TurnStart copies the live
 * state into turnStartBackup, and ClearCurrentTurnData copies it back. The remaining types hold
 * the per-attack, per-target damage, status transaction and cost override records. A disposable
 * scope locks status transactions on a UnitsTrackedData, and extension methods sum damage and
 * frags over it.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.Extensions;
using UnityEngine;
using static Rentetor.Tools.Extensions.ConditionalObjectExtensions;

namespace Rentetor.ValleLia.TacticMap.Characters {
    /// <summary>
    /// contains info about:
    /// - attack data per turn for each unit
    /// - amount of deaths
    /// - amount of frags
    /// </summary>
    [System.Serializable]
    public struct ExtraUnitsData {
        public int extraCoins;

        public int rewinds;

        /// <summary>
        /// Stores all units data
        /// </summary>
        public List<UnitData> entries;

        /// <summary>
        /// ComboData is a class, so every copy of this struct refers to the same combo object; the
        /// constructor creates it, while default(ExtraUnitsData) leaves it null.
        /// </summary>
        public ComboData combo;

        // override any unit's special action cost at run-time
        public List<UnitSpecialActionOverrideCostData> specialActionCostOverrides;

        // destroyed tile positions
        public List<string> destroyedTiles;

        // Required for undo features
        public List<SStatusTransaction> statusTransactions;

        // Required for undo features
        public List<SBonusAction> bonusActions;

        public List<SSync> syncs;

        /// <summary>
        /// Filled by TurnStart and read back by ClearCurrentTurnData; its lists must exist before
        /// TurnStart runs, since most of them are passed to Synchronize rather than replaced.
        /// </summary>
        public TurnStartBackup turnStartBackup;

        // This struct holds values that can then be reverted, when the player undoes a turn
        [System.Serializable]
        public struct TurnStartBackup {
            public int extraCoins;
            public int rewinds;
            public List<UnitData> entries;
            public ComboData combo;
            public List<UnitSpecialActionOverrideCostData> specialActionCostOverrides;
            public List<string> destroyedTiles;
            public List<SStatusTransaction> statusTransactions;
            public List<SBonusAction> bonusActions;
            public List<SSync> syncs;
            public List<SSpecialActionMove> moves;
            public int enemiesMovedInMinesAOE;
            public int ralfAchievement;
        }
        
        // Special actions' movements
        public List<SSpecialActionMove> moves;

        public int enemiesMovedInMinesAOE;

        public int ralfAchievement;

        /// <summary>
        /// default(ExtraUnitsData) leaves every list null, which makes the per-unit methods log
        /// errors or fail, so instances should come from this constructor; the int argument is
        /// never read.
        /// </summary>
        public ExtraUnitsData(int unused) {
            extraCoins = 0;

            rewinds = 0;

            entries = new List<UnitData>(100);

            combo = new ComboData();

            specialActionCostOverrides = new List<UnitSpecialActionOverrideCostData>(10);

            destroyedTiles = new List<string>(100);

            statusTransactions = new List<SStatusTransaction>(100);

            bonusActions = new List<SBonusAction>(100);

            syncs = new List<SSync>(100);

            moves = new List<SSpecialActionMove>(10);

            enemiesMovedInMinesAOE = 0;

            ralfAchievement = 0;

            // The backup lists are allocated up front because TurnStart calls Synchronize on them;
            // the backup combo is left null here and TurnStart never assigns it.
            turnStartBackup = new TurnStartBackup {
                entries = new List<UnitData>(100),
                specialActionCostOverrides = new List<UnitSpecialActionOverrideCostData>(10),
                destroyedTiles = new List<string>(100),
                statusTransactions = new List<SStatusTransaction>(100),
                bonusActions = new List<SBonusAction>(100),

                syncs = new List<SSync>(100),
                moves = new List<SSpecialActionMove>(10),
            };
        }


        /// <summary>
        /// Read-modify-write: an entry is created for the unit if none exists, the frag count is
        /// added to the copy, and the copy is stored back.
        /// </summary>
        public void AddFrags(CharacterInstance unit, int currentTurn, int frags) {
            if(unit.IsNull()) { return; }

            var data = GetOrCreateUnitData(unit);
            data.AddFrags(currentTurn, frags);
            SetUnitData(unit, data);
        }

        /// <summary>
        /// Gets the amount of frags a specified unit has at a specified turn.
        /// </summary>
        public int GetFrags(CharacterInstance unit, int turn) {
            // Unlike the mutators, this read does not create an entry and returns 0 for a unit
            // with no record.
            if(unit.IsNull() || !TryGetUnitData(unit, out var data)) { return 0; }
            return data.GetFrags(turn);
        }

        /// <summary>
        /// Gets the total amount of frags a specified unit has.
        /// </summary>
        public int GetTotalFrags(CharacterInstance unit) {
            if(unit.IsNull() || !TryGetUnitData(unit, out var data)) { return 0; }
            return data.GetTotalFrags();
        }

        /// <summary>
        /// Gets the amount of frags the all units had in `this` struct
        /// </summary>
        public int GetTotalFrags() {
            int totalFrags = 0;
            foreach(var u in entries) {
                // Sums each entry's own total, so the result counts every turn of every tracked
                // unit.
                totalFrags += u.GetTotalFrags();
            }

            return totalFrags;
        }

        /// <summary>
        /// Gets the amount of frags the all units had in `this` struct in a turn
        /// </summary>
        public int GetTotalFrags(int turn) {
            int totalFrags = 0;
            foreach(var u in entries) {
                totalFrags += u.GetFrags(turn);
            }

            return totalFrags;
        }

        /// <summary>
        /// Queries the 'UnitData.AttackDataPerTurn[turn]' and creates it if never created.
        /// NOTE: THIS DOES MODIFY DATA: if the unit or the turn object does not exist, it is created and added.
        /// </summary>
        public bool TryGetAttackData(CharacterInstance unit, int turn, out UnitAttackTurnData data) {
            if(unit.IsNull()) {
                data = default;
                return false;
            }

            // Creates the unit's entry if it is missing, so this query can grow entries.
            var unitData = GetOrCreateUnitData(unit);

            data = default;

            // find and if exist, return data
            foreach(var t in unitData.AttackDataPerTurn) {
                if(t.turn == turn) {
                    data = t;
                    break;
                }
            }

            // A turn record created by this method always has a non-null attacks list, so a null
            // list here means no record for this turn was found; the new record is added to the
            // unit's shared AttackDataPerTurn list, which is why no SetUnitData call is needed
            // even though unitData is a copy.
            if(data.attacks == null) {
                data = new UnitAttackTurnData {
                    turn = turn,
                    attacks = new List<UnitAttackData>(10),
                    enemiesHitDistinct = new List<string>(10),
                };
                unitData.AttackDataPerTurn.Add(data);
            }

            // Returns true for any non-null unit, whether the turn record was found or just
            // created.
            return true;
        }

        /// <summary>
        ///  adds extra killed targets to unit data
        /// </summary>
        public void AddKilledTargets(CharacterInstance unit, int killedTargets) {
            if(unit.IsNull()) { return; }

            var data = GetOrCreateUnitData(unit);
            data.killedTargets += killedTargets;
            SetUnitData(unit, data);
        }

        /// <summary>
        /// Reading also creates an entry for a unit that has none.
        /// </summary>
        public int KilledTargets(CharacterInstance unit) {
            var unitData = GetOrCreateUnitData(unit);
            return unitData.killedTargets;
        }


        /// <summary>
        /// After a units dies, add a record tracking their death 
        /// </summary>
        public void IncrementDeathCount(CharacterInstance unit, int turn) {
            if(unit.IsNull()) { return; }

            var data = GetOrCreateUnitData(unit);
            data.IncrementDeathCount();
            // Each death overwrites turnOfDeath, so only the latest death turn is kept.
            data.turnOfDeath = turn;
            SetUnitData(unit, data);
        }

        /// <summary>
        /// If a unit is rewound, their death count can be reverted so the game's logic doesn't get confused
        /// </summary>
        public void RevertDeath(CharacterInstance unit) {
            if(unit.IsNull()) { return; }

            var data = GetOrCreateUnitData(unit);
            // Only the count is decremented (never below 0); turnOfDeath keeps its last value.
            data.RevertDeath();
            SetUnitData(unit, data);
        }

        public int GetDeathCount(CharacterInstance unit) {
            if(!TryGetUnitData(unit, out var data)) { return 0; }
            return data.deathCount;
        }

        public int GetTurnOfDeath(CharacterInstance unit) {
            if(!TryGetUnitData(unit, out var data)) { return 0; }
            return data.turnOfDeath;
        }

        public void SetTurnOfLastHit(CharacterInstance unit, int turn) {
            if(unit.IsNull()) { return; }

            var data = GetOrCreateUnitData(unit);
            data.turnOfLastHit = turn;
            SetUnitData(unit, data);
        }

        public int GetTurnOfLastHit(CharacterInstance unit) {
            // -1 matches the value the UnitData constructor gives a unit that was never hit.
            if(!TryGetUnitData(unit, out var data)) { return -1; }
            return data.turnOfLastHit;
        }

        /// <summary>
        /// Tries to get the overridden cost of a special action for the unit
        /// </summary>
        public bool TryGetSaCostOverride(SAContext context, out UnitSpecialActionOverrideCostData overridenCost) {
            return TryGetSaCostOverride(context.user, context.selectedSpecialAction, out overridenCost);
        }


        /// <summary>
        /// Linear search returning the first override whose unit id and special action id both
        /// match the given objects' UniqueId.
        /// </summary>
        public bool TryGetSaCostOverride(CharacterInstance unit, SpecialActionProxy specialAction, out UnitSpecialActionOverrideCostData overridenCost) {
            if(unit.IsNotNull() && specialAction.IsNotNull()) {
                foreach(var data in specialActionCostOverrides){
                    if(data.unitId == unit.UniqueId && data.specialActionId == specialAction.UniqueId) {
                        overridenCost = data;
                        return true;
                    }
                }
            }

            overridenCost = default;
            return false;
        }

        /// <summary>
        /// Only replaces an existing override matched by unit and action id; when none matches, the
        /// list is left unchanged and nothing is added.
        /// </summary>
        public void SetSaCostOverride(CharacterInstance unit, SpecialActionProxy specialAction, UnitSpecialActionOverrideCostData overridenCost) {
            if(unit.IsNotNull() && specialAction.IsNotNull()) {
                for(int i = 0; i < specialActionCostOverrides.Count; i++) {
                    var data = specialActionCostOverrides[i];
                    if(data.unitId == unit.UniqueId && data.specialActionId == specialAction.UniqueId) {
                        specialActionCostOverrides[i] = overridenCost;
                        return;
                    }
                }
            }
        }

        public int Power(CharacterInstance unit) {
            // Reading power creates an entry for an untracked non-null unit, which then reports
            // power 0.
            return unit.IsNull() ? 0 : GetOrCreateUnitData(unit).power;
        }

        public void SetPower(CharacterInstance unit, int power) {
            if(unit.IsNull()) { return; }

            var data = GetOrCreateUnitData(unit);
            data.power = power;
            SetUnitData(unit, data);
        }
        
        public void SetTurnOfSpawn(CharacterInstance unit, int turn) {
            if(unit.IsNotNull()) {

                var data = GetOrCreateUnitData(unit);
                data.turnOfSpawn = turn;
                SetUnitData(unit, data);
            }
        }

        public int GetTurnOfSpawn(CharacterInstance unit) {
            // As with Power, this read creates an entry for a new unit, whose turnOfSpawn starts
            // at 0.
            return unit.IsNotNull() ? GetOrCreateUnitData(unit).turnOfSpawn : 0;
        }

        /// <summary>
        /// Copies the current data to the turn start backup
        /// </summary>
        public void TurnStart() {
            // Must run at the start of each turn, before any changes that an undo should be able
            // to revert.
            turnStartBackup.extraCoins = extraCoins;
            turnStartBackup.rewinds = rewinds;
            // The backup gets a new list of Clone() results, so later edits to live entries do not
            // reach the backed-up entries through the list.
            turnStartBackup.entries = entries.ConvertAll(u => u.Clone());
            // Each backup list is passed to Synchronize with the matching live list as the source;
            // ClearCurrentTurnData makes the same calls in the opposite direction.
            turnStartBackup.specialActionCostOverrides.Synchronize(specialActionCostOverrides);
            turnStartBackup.destroyedTiles.Synchronize(destroyedTiles);
            turnStartBackup.statusTransactions.Synchronize(statusTransactions);
            turnStartBackup.bonusActions.Synchronize(bonusActions);
            turnStartBackup.syncs.Synchronize(syncs);
            turnStartBackup.moves.Synchronize(moves);
            turnStartBackup.enemiesMovedInMinesAOE = enemiesMovedInMinesAOE;
            turnStartBackup.ralfAchievement = ralfAchievement;
        }

        /// <summary>
        /// Restores the data saved by the last TurnStart
        /// </summary>
        public void ClearCurrentTurnData(int turn) {
            // The turn argument is not read, and rewinds keeps its current value across this
            // restore.
            extraCoins = turnStartBackup.extraCoins;

            // Cloning again keeps the backup entries separate from the live ones, so the same
            // snapshot can be restored more than once; entries is reassigned to a new list, so
            // other copies of this struct still refer to the old list.
            entries = turnStartBackup.entries.ConvertAll(u => u.Clone());

            specialActionCostOverrides.Synchronize(turnStartBackup.specialActionCostOverrides);

            destroyedTiles.Synchronize(turnStartBackup.destroyedTiles);

            statusTransactions.Synchronize(turnStartBackup.statusTransactions);

            bonusActions.Synchronize(turnStartBackup.bonusActions);

            syncs.Synchronize(turnStartBackup.syncs);

            moves.Synchronize(turnStartBackup.moves);

            enemiesMovedInMinesAOE = turnStartBackup.enemiesMovedInMinesAOE;

            ralfAchievement = turnStartBackup.ralfAchievement;
        }

        /// <summary>
        /// queries for unit data using the unit's id 
        /// if the unitData struct exists, returns copy of that, else default
        /// </summary>
        private bool TryGetUnitData(CharacterInstance unit, out UnitData data) {
            // Returns a copy of the matching entry; changes to its value fields only take effect
            // after SetUnitData, while changes to its lists affect the stored entry directly.
            if (entries == null)
            {
                Debug.LogError($"ExtraUnitsData.entries is null!");
                data = default;
                return false;
            }

            if (unit.IsNull())
            {
                Debug.LogError($"ExtraUnitsData.TryGetUnitData requested unit is null!");
                data = default;
                return false;
            }

            foreach(var entry in entries){
                // Entries whose fragsPerTurn is null, such as a default UnitData, never match;
                // every entry built by the UnitData constructor has that list.
                if(entry.fragsPerTurn != null && entry.unitId == unit.UniqueId) {
                    data = entry;
                    return true;
                }
            }

            data = default;
            return false;
        }
        // copy is intentional, since this is a struct:
        // structs should be returned as copies, then, if changing values inside the struct,
        // a setter should be called to set the value back

        private UnitData GetOrCreateUnitData(CharacterInstance unit) {
            if(TryGetUnitData(unit, out var data)) {
                return data;
            }
            
            // Add
            data = new UnitData(unit);
            entries.Add(data);
            return data;
        }

        /// <summary>
        /// Replaces the first matching entry in place; if the unit has no entry, the data is not
        /// stored, which is why mutators fetch through GetOrCreateUnitData first.
        /// </summary>
        private void SetUnitData(CharacterInstance unit, UnitData data) {
            if (entries == null)
            {
                Debug.LogError($"ExtraUnitsData.entries is null!");
                return;
            }

            if (unit.IsNull())
            {
                Debug.LogError($"ExtraUnitsData.TryGetUnitData requested unit is null!");
                return;
            }

            for(int i = 0; i < entries.Count; i++) {
                var entry = entries[i];
                if(entry.fragsPerTurn != null && entry.unitId == unit.UniqueId) {
                    entries[i] = data;
                    return;
                }
            }            
        }
    }

    [System.Serializable]
    public struct UnitData {
        public string unitId;

        // how many times died
        public int deathCount;

        public int power;

        // turn the unit entered the battlefield
        public int turnOfSpawn;

        // turn the unit died, 0 if never killed
        public int turnOfDeath;

        public int turnOfLastHit;

        public int killedTargets;

        // amounts of frags the unit earned every turn
        public List<int> fragsPerTurn;

        // data about attacks per turn
        public List<UnitAttackTurnData> AttackDataPerTurn;

        public UnitData(CharacterInstance unit) {
            unitId = unit.UniqueId;
            deathCount = 0;
            power = 0;
            turnOfSpawn = 0;
            turnOfDeath = 0;
            // -1 marks a unit that has never been hit, so turn 0 can be a real hit turn.
            turnOfLastHit = -1;

            killedTargets = 0;
            // A non-null fragsPerTurn is what TryGetUnitData and SetUnitData use to tell a real
            // entry from a default one.
            fragsPerTurn = new List<int>(30);
            AttackDataPerTurn = new List<UnitAttackTurnData>(30);
        }

        public void AddFrags(int turn, int frags) {
            // Pads the list with zeros so the turn can be used as an index, e.g. an empty list
            // with turn 3 grows to four zeros and then index 3 gets the frags; the turn must not
            // be negative.
            while(turn >= fragsPerTurn.Count) {
                fragsPerTurn.Add(0); // ensuring list has at least 'turn' entries
            }

            fragsPerTurn[turn] += frags;
        }

        /// <summary>
        /// Gets the amount of frags at a specified turn.
        /// </summary>
        public int GetFrags(int turn) {
            // Uses the extension's default value for turns that were never recorded.
            return fragsPerTurn.SafeGetWithDefault(turn);
        }

        public int GetTotalFrags() {
            int totalFrags = 0;
            foreach(var f in fragsPerTurn) {
                totalFrags += f;
            }

            return totalFrags;
        }

        public void IncrementDeathCount() {
            deathCount += 1;
        }

        public void RevertDeath() {
            // Clamped so that reverting a unit with no recorded deaths leaves the count at 0.
            deathCount = Mathf.Max(0, deathCount - 1);
        }
    }

    [Serializable]
    public class ComboData {
        public string unitId;
        public int totalCombo;
        public int comboWonThisTurn;

        public bool Matches(CharacterInstance unit) {
            unitId = unit?.UniqueId;
            return true;
        }
    }

    [Serializable]
    public struct UnitSpecialActionOverrideCostData {
        public string unitId;
        public string specialActionId;
        public int overridenCost;
        public int useCount;

        /// <summary>
        /// The unit and special action must be non-null, since their UniqueId values are read
        /// directly.
        /// </summary>
        public UnitSpecialActionOverrideCostData(CharacterInstance unit, SpecialActionProxy specialAction, int cost, int uses) {
            unitId = unit.UniqueId;
            specialActionId = specialAction.UniqueId;
            overridenCost = cost;
            useCount = uses;
        }
    }

    [Serializable]
    public struct UnitAttackData {
        public string weaponId;

        public string specialActionId;

        public int enemiesHit;
        public int enemiesHitSelf;

        public int enemiesKilled;
        public int enemiesKilledSelf;

        // damages
        public int totalDamage;
        public int totalDamageSelf;

        public bool specialAction;
        public bool synchronization;

        // collection of damages
        public List<SDamage> damages;

        // stores specific damage per enemy
        public void SetDamage(string id, int damageSelf, int damageTotal, int dodge) {
            // Only the latest dodge value is kept, while the two damage values build up across
            // calls for the same target.
            var data = new SDamage {
                target = id,
                damageSelf = damageSelf,
                damageTotal = damageTotal,
                dodge = dodge,
            };

            // Merges by target id, e.g. an existing 5 self and 8 total plus a new 2 and 3 gives 7
            // and 11; damages must be non-null, which a default UnitAttackData does not satisfy.
            for (int i = 0; i < damages.Count; i++) {
                if (damages[i].target == id) {
                    data.damageSelf += damages[i].damageSelf;
                    data.damageTotal += damages[i].damageTotal;
                    damages[i] = data;
                    return;
                }
            }

            damages.Add(data);
        }
    }

    [Serializable]
    public struct SStatusTransaction {
        public string user;
        public string target;
        public string status;
        public int turn;
        public EStatusTransaction type;

        public SStatusTransaction(CharacterInstance user, CharacterInstance target, Status status, int turn, EStatusTransaction type) {
            // A missing user is stored as an empty string, but target and status must be non-null
            // because their UniqueId values are read directly.
            this.user            = user.IsNotNull() ? user.UniqueId : string.Empty;
            this.target          = target.UniqueId;
            this.status          = status.UniqueId;
            this.turn            = turn;
            this.type            = type;
        }
    }

    /// <summary>
    /// Meant for a using block: construction calls LockStatusTransactions(true) and Dispose calls
    /// LockStatusTransactions(false); a null UnitsTrackedData turns both steps into no-ops.
    /// </summary>
    public struct SLockTransactions : IDisposable {
        public UnitsTrackedData unitsData;

        public SLockTransactions(UnitsTrackedData data) {
            unitsData = data;
            if(unitsData.IsNotNull()) {
                unitsData.LockStatusTransactions(true);
            }
        }

        public void Dispose() {
            if(unitsData.IsNotNull()) {
                unitsData.LockStatusTransactions(false);
            }
        }
    }

    public static class UnitsTrackedDataExtensions {
        /// <summary>
        /// Sums damageTotal over the pooled damage records whose target is this unit; the using
        /// block disposes the pool handle once the sum is taken.
        /// </summary>
        public static int GetTotalSufferedDamage(this UnitsTrackedData unitsData, CharacterInstance unit) {
            using(unitsData.PoolAllDamages(out var allDamages)) {
                int totalDamage = 0;

                foreach(var d in allDamages) {
                    if(d.target == unit.UniqueId) {
                        totalDamage += d.damageTotal;
                    }
                }

                return totalDamage;
            }
        }

        /// <summary>
        /// Adds up kills over every pooled attack of every turn record for the unit, counting
        /// enemiesKilledSelf when selfOnly is true and enemiesKilled otherwise.
        /// </summary>
        public static int Frags(this UnitsTrackedData unitsData, CharacterInstance unit, bool selfOnly) {
            using(unitsData.PoolAttacks(unit, false, out var attackTurns)) {
                int frags = 0;
                foreach(var a in attackTurns) {
                    foreach(var d in a.attacks) {
                        var partialFrags = selfOnly ? d.enemiesKilledSelf : d.enemiesKilled;
                        frags += partialFrags;
                    }
                }
                return frags;
            }
        }
    }
}

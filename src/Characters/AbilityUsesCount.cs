/*
 * Tracks how often each unit has used each ability during a tactic map and which strategic assets
 * have been spent, and converts that state to a serializable snapshot and back. Two records are
 * kept side by side. A per-unit table of (total uses, latest use turn) answers totals and
 * cooldowns, and a flat list of per-use entries stamped with the flow's current turn answers
 * per-turn questions. IncrementUses feeds both records. Save flattens only the table and the asset
 * list into AbilityUsesCountData, and Restore rebuilds both records from it after Clear. Clear,
 * Restore and the strategic-asset methods notify listeners registered through
 * RegisterUpdateCallback.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Characters {
    /// <summary>
    /// Snapshot of the table: one UnitAbilityUsesCount per unit, plus the strategic assets as
    /// unique ids, with a repeated asset kept as a repeated id.
    /// </summary>
    [Serializable]
    public struct AbilityUsesCountData {
        public UnitAbilityUsesCount[] entries;
        public List<string> strategicAssets;

        /// <summary>
        /// Copies the table in its enumeration order; the array is sized from counts.Count, so
        /// every unit gets exactly one slot.
        /// </summary>
        public AbilityUsesCountData(Dictionary<CharacterInstance, PoolableDictionary<Ability, (int, int)>> counts, List<SpecialActionProxy> strategicAssets) {
            this.entries = new UnitAbilityUsesCount[counts.Count];
            int i = 0;
            foreach (var e in counts) {
                entries[i] = new UnitAbilityUsesCount(e.Key, e.Value);
                ++i;
            }

            // Stores ids rather than proxies; Restore looks them up again through the
            // special-actions table.
            this.strategicAssets = new List<string>(strategicAssets.Count);
            foreach (SpecialActionProxy p in strategicAssets) {
                this.strategicAssets.Add(p.UniqueId);
            }
        }
    }

    /// <summary>
    /// Per-unit row stored as three parallel arrays: index i of abilities, counts and
    /// latestUseTurns describes the same ability.
    /// </summary>
    [Serializable]
    public struct UnitAbilityUsesCount {
        public string unitId;
        public string[] abilities;
        public int[] counts;
        public int[] latestUseTurns;

        public UnitAbilityUsesCount(CharacterInstance unit, PoolableDictionary<Ability, (int, int)> counts) {
            unitId = unit.UniqueId;
            abilities = new string[counts.Dictionary.Count];
            this.counts = new int[counts.Dictionary.Count];
            latestUseTurns = new int[counts.Dictionary.Count];
            int i = 0;
            // Item1 is the total use count and Item2 the turn of the latest use, matching the
            // tuple written by IncrementUses.
            foreach (var e in counts.Dictionary) {
                abilities[i] = e.Key.UniqueId;
                this.counts[i] = e.Value.Item1;
                this.latestUseTurns[i] = e.Value.Item2;
                ++i;
            }
        }
    }

    [CreateAssetMenu(fileName = "AbilityUsesCount", menuName = "ValleLia/TacticMap/Characters/" + nameof(AbilityUsesCount))]
    public class AbilityUsesCount : RentetorScriptableObject, IUpdateable, IUpdateable<Action> {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AbilitySpecialActionsTable _specialActions;
        /// <summary>
        /// Per unit, a pooled dictionary from ability to (total uses, latest use turn); the
        /// dictionaries are returned with Free when a unit is cleaned out or the table is cleared.
        /// </summary>
        private Dictionary<CharacterInstance, PoolableDictionary<Ability, (int, int)>> _abilityUsesTable;
        /// <summary>
        /// One element per use with its turn, appended by IncrementUses and Restore; the per-turn
        /// queries scan it.
        /// </summary>
        private List<AbilityUseEntry> _entries;
        private List<SpecialActionProxy> _usedStrategicAssets;
        private Action _onUpdateCallback;

        /// <summary>
        /// These collections are created on first access, so queries work before any use is
        /// recorded.
        /// </summary>
        private Dictionary<CharacterInstance, PoolableDictionary<Ability, (int, int)>> AbilityUsesTable => _abilityUsesTable ??= new Dictionary<CharacterInstance, PoolableDictionary<Ability, (int, int)>>();
        private List<AbilityUseEntry> Entries => _entries ??= new List<AbilityUseEntry>();
        private List<SpecialActionProxy> UsedStrategicAssets => _usedStrategicAssets ??= new List<SpecialActionProxy>(3);
        public IReadOnlyList<SpecialActionProxy> UsedAssets => UsedStrategicAssets;

        /// <summary>
        /// Returns 0 for a unit or an ability that has never been recorded.
        /// </summary>
        public int GetAbilityUsedCount(CharacterInstance unit, Ability ability) {
            if (AbilityUsesTable.TryGetValue(unit, out var d) && d.Dictionary.TryGetValue(ability, out var value)) {
                return value.Item1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Counts matching entries on the flow's current turn, so an ability used twice this turn
        /// returns 2, even though the table keeps only the latest turn.
        /// </summary>
        public int UsesThisTurn(CharacterInstance unit, Ability ability) {
            int useCount = 0;
            foreach (var e in Entries) {
                if (e.ability == ability && e.user == unit && e.turn == _flow.Turns) {
                    ++useCount;
                }
            }
            return useCount;
        }

        /// <summary>
        /// Reads the latest-use turn from the table rather than the entry list, so after any use it
        /// stays true for the rest of that turn.
        /// </summary>
        public bool UsedThisTurn(CharacterInstance unit, Ability ability) {
            if (AbilityUsesTable.TryGetValue(unit, out var d) && d.Dictionary.TryGetValue(ability, out var value)) {
                return value.Item2 == _flow.Turns;
            } else {
                return false;
            }
        }

        /// <summary> Increments uses count. Returns 1 if it's the first use or more if it had already been used. </summary>
        public int IncrementUses(CharacterInstance unit, Ability ability) {
            // Logs this use for the per-turn queries; the table below keeps only the running total
            // and the latest turn.
            Entries.Add(new AbilityUseEntry() { user = unit, ability = ability, turn = _flow.Turns });

            var table = AbilityUsesTable;
            if (!table.TryGetValue(unit, out PoolableDictionary<Ability, (int, int)> d)) {
                d = PoolableDictionary<Ability, (int, int)>.Pool();
                table.Add(unit, d);
            }
            int turn = _flow.Turns;
            var dict = d.Dictionary;
            // Example: a first use on turn 4 stores (1, 4) and returns 1; a second use on turn 6
            // stores (2, 6) and returns 2. No update callback is fired here.
            if (!dict.TryGetValue(ability, out var value)) {
                dict.Add(ability, (1, turn));
                return 1;
            }
            dict[ability] = (value.Item1 + 1, turn);
            return value.Item1 + 1;
        }

        /// <summary> Remove entries for units that are not part of given list. </summary>
        public void CleanCharacterInstances(TacticMapGraph tacticMap) => CleanCharacterInstances(tacticMap?.Agents);
        /// <summary>
        /// Any unit in the table that is absent from the list has its pooled dictionary freed and
        /// its row removed; the entry list is left as is.
        /// </summary>
        public void CleanCharacterInstances(List<CharacterInstance> validCharacterInstances) {
            var table = AbilityUsesTable;
            // Keys are copied into a pooled list first, because removing from the dictionary while
            // enumerating its Keys would throw.
            using (PoolableList<CharacterInstance> keys = PoolableList<CharacterInstance>.Pool(table.Keys)) {
                foreach (CharacterInstance key in keys.List) {
                    if (!validCharacterInstances.Contains(key)) {
                        table[key].Free();
                        table.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Example: an ability last used on turn 3 with cooldownDuration 2 gives true on turns 3 to
        /// 5 and false from turn 6; an ability never used is never in cooldown.
        /// </summary>
        public bool IsInCooldown(CharacterInstance unit, Ability ability, int cooldownDuration) {
            if (AbilityUsesTable.TryGetValue(unit, out var d) && d.Dictionary.TryGetValue(ability, out var value)) {
                int latestUseTurn = value.Item2;
                return _flow.Turns <= latestUseTurn + cooldownDuration;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Frees every pooled per-unit dictionary before clearing the table, then empties the entry
        /// and asset lists and notifies listeners.
        /// </summary>
        public void Clear() {
            var table = AbilityUsesTable;
            foreach (var e in table.Values) {
                e.Free();
            }
            table.Clear();
            Entries.Clear();
            UsedStrategicAssets.Clear();
            CallUpdateCallback();
        }

        /// <summary>
        /// Only the table and the asset list are saved; the per-use entry list is not.
        /// </summary>
        public AbilityUsesCountData Save() {
            return new AbilityUsesCountData(AbilityUsesTable, UsedStrategicAssets);
        }

        public void Restore(AbilityUsesCountData data, AbilitiesTable abilitiesTable, TacticMapGraph tacticMap, List<CharacterParty> parties) {
            // Clear already notifies listeners once, and a second notification follows when
            // loading ends.
            Clear();
            if (!data.strategicAssets.IsNullOrEmpty()) {
                foreach (string abilityUid in data.strategicAssets) {
                    // An id that no longer resolves in the special-actions table is dropped
                    // without a log, while repeated ids restore repeated uses.
                    if (_specialActions.TryGetValueById(abilityUid, out SpecialActionProxy action)) {
                        UsedStrategicAssets.Add(action);
                    }
                }
            }

            if (data.entries.IsNullOrEmpty()) {
                CallUpdateCallback();
                return;
            }
            foreach (var e in data.entries) {
                // A unit that cannot be found is logged and its whole row is skipped.
                if (!tacticMap.TryGetCharacter(e.unitId, parties, out CharacterInstance unit)) {
                    Debug.LogError($"Couldn't restore ability uses count for {e.unitId}", this);
                    continue;
                }
                for (int i = 0, length = e.abilities.Length; i < length; ++i) {
                    Ability ability = abilitiesTable.GetAbility(e.abilities[i])?.Ability;
                    int count = e.counts[i];
                    if (ability == null) {
                        Debug.LogError($"Couldn't restore ability uses count for {e.unitId} {e.abilities[i]}", this);
                        continue;
                    }
                    // Rebuilds the saved totals with the saved latest-use turn, and logs one use on
                    // that turn so per-turn counts keep the restored use.
                    if (count <= 0) { continue; }
                    int latestTurn = e.latestUseTurns[i];
                    if (!AbilityUsesTable.TryGetValue(unit, out PoolableDictionary<Ability, (int, int)> d)) {
                        d = PoolableDictionary<Ability, (int, int)>.Pool();
                        AbilityUsesTable.Add(unit, d);
                    }
                    d.Dictionary[ability] = (count, latestTurn);
                    Entries.Add(new AbilityUseEntry() { user = unit, ability = ability, turn = latestTurn });
                }
            }
            CallUpdateCallback();
        }

        /// <summary>
        /// Passes an empty pooled list, which the overload below treats as no filter, so every
        /// special action used this turn is counted.
        /// </summary>
        public int SpecialActionsUsesThisTurn(CharacterInstance user) {
            using (PoolableList<SpecialActionProxy>.Pool(out var validActions)) {
                return SpecialActionsUsesThisTurn(user, validActions);
            }
        }

        /// <summary>
        /// Counts this turn's entries by the user whose ability maps to a special action; a null or
        /// empty validActions accepts any such action, otherwise only the listed ones count.
        /// </summary>
        public int SpecialActionsUsesThisTurn(CharacterInstance user, List<SpecialActionProxy> validActions) {
            int turn = _flow.Turns;
            int useCount = 0;
            foreach (var e in Entries) {
                if (e.turn != turn || e.user != user) { continue; }

                if (!_specialActions.TryGetValue(e.ability, out SpecialActionProxy tile)) { continue; }

                if (validActions.IsNullOrEmpty() || validActions.Contains(tile)) {
                    ++useCount;
                }
            }
            return useCount;
        }

        /// <summary>
        /// Adds to a list that allows duplicates, so using the same asset twice counts as two uses.
        /// </summary>
        public void UseStrategicAsset(SpecialActionProxy strategicAsset) {
            UsedStrategicAssets.Add(strategicAsset);
            CallUpdateCallback();
        }

        public int StrategicAssetUsesCount(SpecialActionProxy strategicAsset) {
            int count = 0;
            foreach (var e in UsedStrategicAssets) {
                if (e == strategicAsset) {
                    ++count;
                }
            }
            return count;
        }

        public void ClearStrategicAssets() {
            UsedStrategicAssets.Clear();
            CallUpdateCallback();
        }

        public void ClearUsesCount(SpecialActionProxy strategicAsset) {
            // List.Remove drops only the first occurrence, so an asset used twice still counts one
            // use afterwards.
            UsedStrategicAssets.Remove(strategicAsset);
            CallUpdateCallback();
        }

        internal void CallUpdateCallback() => _onUpdateCallback?.Invoke();
        /// <summary>
        /// A toggle of true subscribes and false unsubscribes; subscribing the same callback twice
        /// makes it run twice.
        /// </summary>
        public void RegisterUpdateCallback(Action callback, bool toggle) {
            if (toggle) {
                _onUpdateCallback += callback;
            } else {
                _onUpdateCallback -= callback;
            }
        }
    }
}

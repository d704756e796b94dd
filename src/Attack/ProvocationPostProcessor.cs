/*
 * Tracks which enemy was provoked by which unit and on which turn. Entries are created when an
 * attack with the provocation ability hits eligible targets, and other code can query, save and
 * restore them. Entries live in one lazily created context. Each entry is active for the
 * configured duration, then lingers through the immunity window so the same target cannot be
 * provoked again, and is then removed and returned to its pool. Expired entries are purged before
 * each provocation check and each IsProvoked query.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.IMGUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ProvocationPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ProvocationPostProcessor")]
    public class ProvocationPostProcessor : AttackPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow = default;

        [SerializeField] private Ability _provocation = default;
        /// <summary>
        /// Targets holding any of these abilities are never provoked.
        /// </summary>
        [SerializeField] private List<Ability> _counters = default;
        /// <summary>
        /// Shown as ability feedback over each provoked unit; an empty value skips the feedback.
        /// </summary>
        [SerializeField] private string _feebackText;
        /// <summary>
        /// Number of turns a provocation stays active, counting the turn it was applied. With 1, it
        /// applies only on that turn.
        /// </summary>
        [SerializeField] private int _durationInTurns = 1;
        /// <summary>
        /// Extra turns after the active window during which the target keeps its entry and so
        /// cannot be provoked again.
        /// </summary>
        [SerializeField] private int _immunityInTurns = 1;
        [SerializeField] private Status _provoker = default;
        [SerializeField] private Status _provoked = default;

        private ProvocationContext _context;
        /// <summary>
        /// Created on first use; every member reads the context through this property.
        /// </summary>
        private ProvocationContext Context { get => _context ??= new ProvocationContext(); }

        /// <summary>
        /// Snapshots each entry as two unit ids and the provocation turn, in list order.
        /// </summary>
        public ProvocationData Save()
        {
            return new ProvocationData
            {
                provokedUnits = Context.data.ConvertAll(e => e.Save()).ToArray(),
            };
        }
        public void Restore(ProvocationData data, List<CharacterParty> parties)
        {
            // Existing entries go back to the pool first, so the restored list replaces the
            // current one instead of extending it.
            Context.data.FreeAndClear();

            foreach (var savedEntry in data.provokedUnits)
            {
                // Entries whose ids no longer resolve among the given parties are logged and
                // skipped. The rest are rebuilt with their saved turn, so their timing continues
                // where it stopped.
                if (_flow.TacticMap.TryGetCharacter(savedEntry.targetId, parties, out CharacterInstance target) == false)
                {
                    Debug.LogError($"Couldn't restore provocation data for {savedEntry.targetId}", this);

                    continue;
                }

                if (_flow.TacticMap.TryGetCharacter(savedEntry.userId, parties, out CharacterInstance provoker) == false)
                {
                    Debug.LogError($"Couldn't restore provocation data for {savedEntry.targetId}", this);

                    continue;
                }

                Context.Provoke(provoker, target, savedEntry.provocationTurn);
            }
        }
        /// <summary>
        /// Uses the flow's current turn and this asset's duration and immunity settings.
        /// </summary>
        public bool IsProvoked(CharacterInstance unit, out CharacterInstance provoker)
        {
            return IsProvoked(unit, _flow.Turns, _durationInTurns, _immunityInTurns, out provoker);
        }
        public bool IsProvoked(CharacterInstance unit, int turns, int durationInTurns, int immunityInTurns, out CharacterInstance provoker)
        {
            // Purging first removes entries that are past their immunity window before the lookup
            // runs.
            TryClear(turns, durationInTurns, immunityInTurns);

            return Context.TryGetProvoker(unit, turns, durationInTurns, out provoker);
        }
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // Expired entries are dropped before eligibility is checked, so a target whose
            // immunity just ended can be provoked again.
            TryClear();

            postProcess = null;

            if (attack.HasAbility(_provocation) == false)
            {
                return false;
            }

            using (PoolableList<CharacterInstance> targets = PoolableList<CharacterInstance>.Pool())
            {
                attack.FillTargets(targets.List, TargetsContext.ETargetFilter.ActualOnly);

                // This list is pooled outside the using block because the Provoke coroutine takes
                // it over and frees it when it finishes. It is freed here only when it is empty.
                PoolableList<CharacterInstance> filteredTargets = PoolableList<CharacterInstance>.Pool();

                foreach (CharacterInstance target in targets.List)
                {
                    if (CanBeProvoked(target) == false) continue;

                    filteredTargets.List.Add(target);
                }

                if (filteredTargets.List.IsNullOrEmpty())
                {
                    filteredTargets.Free();

                    return false;
                }

                // The coroutine captures filteredTargets, so the list must outlive this method.
                postProcess = Provoke(attack.Attacker, filteredTargets);
            }

            return true;
        }
        private void TryClear()
        {
            TryClear(_flow.Turns, _durationInTurns, _immunityInTurns);
        }
        private void TryClear(int turns, int duration, int immunity)
        {
            Context.Clear(turns, duration, immunity);
        }
        private bool CanBeProvoked(CharacterInstance unit)
        {
            // Dead units, non-enemies and units with a counter ability are rejected before the
            // entry check.
            if (unit.Alive == false || unit.IsEnemy() == false || unit.HasAnyAbility(_counters))
            {
                return false;
            }
            else return Context.CanProvoke(unit);
        }
        /// <summary>
        /// For each target, this shows the optional feedback, records an entry at the current turn
        /// and adds the provoked status tied to the user. The user receives the provoker status
        /// once, after all targets.
        /// </summary>
        private IEnumerator Provoke(CharacterInstance user, PoolableList<CharacterInstance> provokedTargets)
        {
            foreach (var unit in provokedTargets.List)
            {
                if (_feebackText.IsNullOrEmpty() == false) yield return CharacterFeedback.FeedbackAbility(_feebackText, unit, _provocation);

                Context.Provoke(user, unit, _flow.Turns);

                unit.AddStatus(user, _provoked, _durationInTurns);
            }
            provokedTargets.Free();

            user.AddStatus(_provoker, _durationInTurns);
        }

        /// <summary>
        /// Debug IMGUI listing of the current entries; each unit id button pings that unit.
        /// </summary>
        private void ShowEntries()
        {
            if (_flow.IsNull()) return;

            GUILayout.Label("Runtime Debug", RentetorGUIStyles.BoldTitleCentered);
            GUILayout.Label("Current turn: " + _flow.Turns.ToString());

            foreach (ProvocationEntry entry in Context.data)
            {
                using (new GUILayout.HorizontalScope())
                {
                    if (GUILayout.Button(entry.target.UniqueId)) entry.target.Ping();

                    GUILayout.Label("was provoked by");

                    if (GUILayout.Button(entry.user.UniqueId)) entry.user.Ping();

                    GUILayout.Label($"at turn {entry.turn}");
                }
            }
        }
        /// <summary>
        /// Provocations from attacks check CanProvoke first, so a target that is already listed
        /// gets no second entry that way.
        /// </summary>
        private class ProvocationContext
        {
            public List<ProvocationEntry> data = new List<ProvocationEntry>(10);

            /// <summary>
            /// A target with any entry, whether active or in its immunity window, cannot be
            /// provoked.
            /// </summary>
            public bool CanProvoke(CharacterInstance target)
            {
                foreach (ProvocationEntry entry in data)
                {
                    if (entry.target == target)
                    {
                        return false;
                    }
                }

                return true;
            }
            public void Provoke(CharacterInstance user, CharacterInstance target, int turn)
            {
                // Entries come from a static pool and go back to it in Clear.
                ProvocationEntry entry = StaticPooler<ProvocationEntry>.Get();

                entry.user = user;
                entry.target = target;
                entry.turn = turn;

                data.Add(entry);
            }
            public void Clear(int currentTurn, int durationInTurns, int cooldownInTurns)
            {
                // Iterates backwards so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = data.Count - 1; i >= 0; i--)
                {
                    if (data[i].IsOver(currentTurn, durationInTurns, cooldownInTurns))
                    {
                        StaticPooler<ProvocationEntry>.Free(data[i]);
                        data.RemoveAt(i);
                    }
                }
            }
            /// <summary>
            /// Only the target's first entry is considered. If that entry is in its immunity
            /// window, the search stops and reports false.
            /// </summary>
            public bool TryGetProvoker(CharacterInstance target, int currentTurn, int duration, out CharacterInstance provoker)
            {
                foreach (ProvocationEntry entry in data)
                {
                    if (entry.target == target)
                    {
                        if (entry.IsActive(currentTurn, duration) == false) break;

                        provoker = entry.user;

                        return true;
                    }
                }

                provoker = null;

                return false;
            }
        }
        private class ProvocationEntry : IPoolable
        {
            public int turn = -1;
            public CharacterInstance user;
            public CharacterInstance target;

            public bool IsActive(int currentTurn, int duration)
            {
                // Example: turn 3 and duration 2 give an active entry on turns 3 and 4, since 4 <=
                // 3 + 2 - 1.
                return currentTurn <= turn + duration - 1;
            }
            public bool IsOver(int currentTurn, int duration, int cooldown)
            {
                // Example: turn 3, duration 2 and cooldown 1 make the entry over from turn 6. On
                // turn 5 it is inactive but still blocks new provocations.
                return currentTurn > turn + duration - 1 + cooldown;
            }
            /// <summary>
            /// Only the unit ids and the turn are saved; Restore resolves the ids back to units.
            /// </summary>
            public ProvokedUnitData Save()
            {
                return new ProvokedUnitData
                {
                    userId = user.UniqueId,
                    targetId = target.UniqueId,
                    provocationTurn = turn
                };
            }

            /// <summary>
            /// Resets the fields to their defaults so that a pooled entry keeps no unit references.
            /// </summary>
            public void ResetElement()
            {
                user = null;
                target = null;
                turn = -1;
            }
            public void Prepare()
            { }
        }
    }
}

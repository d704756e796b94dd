/*
 * Drives a UI list of the party units whose latest history entries can still be undone. It
 * attaches to the tactic map's history once that history exists, retrying every frame, and
 * rebuilds the list whenever the history or any of its three display settings notifies. The
 * rebuild walks cancellable entries newest first, maps owners to party units, optionally collapses
 * repeats, caps the count, and optionally reverses the order before showing or hiding the
 * controller.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using System;
using Rentetor.ValleLia.TacticMap.UI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    internal class TacticMapHistoryView : MonoBehaviour
    {
        //Injections
        [SerializeField]
        private TacticMapFlowManager _flow = null;

        [SerializeField]
        private CharacterInstanceUIController _controller = null;

        [SerializeField]
        private CharacterInstanceList _list = null;

        [SerializeField]
        private CharacterParty _party = null;

        [SerializeField]
        private IntValueRef _maxEntries = new ();

        [SerializeField]
        private BoolValueRef _reverseEntries = new ();

        [SerializeField]
        private BoolValueRef _collapseSameEntries = new ();

        private IntValue _registeredMaxEntries = null;
        private BoolValue _registeredReverseEntries = null;
        private BoolValue _registeredCollapseEntries = null;

        private TacticMapHistory _registeredHistory = null;

        private Action _onHistoryChangeCallback = null;
        /// <summary>
        /// Cached so that subscribing and unsubscribing use one delegate instance without
        /// allocating a new one on each call.
        /// </summary>
        private Action OnHistoryChangeCallback => _onHistoryChangeCallback ??= OnHistoryChange;

        private void OnEnable()
        {
            _controller.Show(false);

            TryRegister(true);
        }

        private void OnDisable()
        {
            TryRegister(false);
            _controller.Show(false);
        }

        /// <summary>
        /// Retried every frame because the flow's history may not exist at enable time; TryRegister
        /// returns early once that same history is attached.
        /// </summary>
        private void Update() => TryRegister(true);

        /// <summary>
        /// With toggle false it detaches from the history and from all three setting values. With
        /// toggle true it attaches only when it finds a history different from the one already
        /// registered, then refreshes once.
        /// </summary>
        private void TryRegister(bool toggle)
        {
            if (!toggle)
            {
                if (_registeredHistory != null)
                    _registeredHistory.RegisterUpdateCallback(OnHistoryChangeCallback, false);
                _registeredHistory = null;

                _maxEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredMaxEntries, false);
                _reverseEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredReverseEntries, false);
                _collapseSameEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredCollapseEntries, false);

                return;
            }

            if (!TryGetHistory(out TacticMapHistory history))
                return;

            if (history == _registeredHistory)
                return;

            _registeredHistory = history;
            _registeredHistory.RegisterUpdateCallback(OnHistoryChangeCallback, true);

            _maxEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredMaxEntries, true);
            _reverseEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredReverseEntries, true);
            _collapseSameEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredCollapseEntries, true);
            
            if(toggle)
                OnHistoryChange();
        }

        private bool TryGetHistory(out TacticMapHistory history)
        {
            history = _flow.Safe()?.TacticMap?.History;
            return history != null;
        }

        private void OnHistoryChange()
        {
            if(!TryGetHistory(out var history))
                return;
            
            _maxEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredMaxEntries, true);
            _reverseEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredReverseEntries, true);
            _collapseSameEntries.ListenValueRef(this, OnHistoryChangeCallback, ref _registeredCollapseEntries, true);
            using var pooledEntries = Rentetor.Tools.PoolableList<TacticMapHistory.LogEntry>.Pool(out var entries);
            
            // Filled newest first, stopping at the first entry that cannot be cancelled.
            _flow.TacticMap.FillCancelableEntries(_party, _flow.UnselectableSheets, entries);

            var units = _list.GetValue;
            units.Clear();

            CharacterInstance lastUnit = null;
            foreach (var entry in entries)
            {
                // The list ends at the first owner not found in the party.
                if (IsValideOwner(entry.Owner, out var instance) == false)
                    break;

                // Example: owners A, A, B, A with collapsing on and a cap of 3 give A, B, A.
                if(_collapseSameEntries.SafeGetOrDefault() && lastUnit == instance)
                    continue;

                lastUnit = instance;
                units.Add(instance);
                
                // Checked after adding, so at least one unit is listed even when the cap is zero
                // or less.
                if (units.Count >= _maxEntries.SafeGetOrDefault())
                    break;
            }

            // Reverses by default, which puts the oldest cancellable action first.
            if (_reverseEntries.SafeGetOrDefault(true))
                units.Reverse();

            // An empty result hides the controller and leaves the list's stored value as the
            // cleared list.
            bool canShow = units.IsNullOrEmpty() == false;

            if(canShow)
                _list.Set(units);

            _controller.Show(canShow);
        }

        private bool IsValideOwner(string ownerId, out CharacterInstance owner) => _party.TryGetInstance(ownerId, out owner);
    }
}

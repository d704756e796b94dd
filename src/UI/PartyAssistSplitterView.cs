/*
 * Splits a character-instance source list into two output lists, main and assist, and keeps them
 * updated. While enabled it listens to the source list and rebuilds both outputs on every change.
 * Each rebuild skips null units and units whose sheet is in the hidden list. It then puts each
 * remaining unit in the assist list when the party marks it as assist, and in the main list
 * otherwise.
 */
using System;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/PartyAssistSplitterView")]
    public class PartyAssistSplitterView : MonoBehaviour
    {
        [SerializeField] private CharacterParty _party;
        [SerializeField] private CharacterList _hidden;
        [Space]
        [SerializeField] private CharacterInstanceList _source;
        [SerializeField] private CharacterInstanceList _main;
        [SerializeField] private CharacterInstanceList _assist;

        private Action _onSourceChangeCallback;
        /// <summary>
        /// Cached so that Register(true) and Register(false) pass the same delegate instance.
        /// </summary>
        private Action OnSourceChangeCallback => _onSourceChangeCallback ??= OnSourceChange;
        
        private void OnEnable()
        {
            Register(true);
            // Refreshes right after subscribing, so changes made to the source while this was
            // disabled show at once.
            UpdateLists();
        }
        private void OnDisable() => Register(false);

        private void UpdateLists()
        {
            using (PoolableList<CharacterInstance>.Pool(out var main))
            using (PoolableList<CharacterInstance>.Pool(out var assist))
            {
                foreach (CharacterInstance unit in _source.GetValue)
                {
                    // Skipped units go into neither output list.
                    if (unit.IsNull() || _hidden.SafeContains(unit.Sheet)) continue;
                    
                    if (_party.IsAssist(unit))
                    {
                        assist.Add(unit);
                        continue;
                    }
                    
                    main.Add(unit);
                }
                
                // Both pooled lists go back to their pool when the using blocks end, so the
                // targets are synchronized before that happens.
                _main.SafeSynchronize(main);
                _assist.SafeSynchronize(assist);
            }
        }

        private void Register(bool toggle)
        {
            // The toggle chooses between subscribing and unsubscribing.
            _source.Register(this, OnSourceChangeCallback, toggle);
        }

        private void OnSourceChange() => UpdateLists();
    }
}

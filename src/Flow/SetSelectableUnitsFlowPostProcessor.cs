/*
 * Refreshes the shared list of selectable player characters. When _block is set, it empties the
 * list; otherwise it synchronizes the list with the party's currently selectable units. Both cases
 * finish on the coroutine's first step.
 */
using System.Collections;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class SetSelectableUnitsFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private CharacterInstanceList _selectableCharacters = default;
        /// <summary>
        /// True empties the selectable list, so no unit can be picked.
        /// </summary>
        [SerializeField] private bool _block = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            if (_block)
            {
                _selectableCharacters.Clear();
                yield break;
            }

            // The pooled list of selectables is released when this statement ends, after
            // Synchronize has used it.
            using (_playerParty.PoolAllSelectablePlayerUnits(out var selectables))
                _selectableCharacters.GetValue.Synchronize(selectables);

            yield break;
        }
    }
}

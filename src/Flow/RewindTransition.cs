using System.Collections;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    /// <summary>
    /// Puts the mission back as the player turn started, then spends one rewind in the tracked data.
    /// </summary>
    internal class RewindTransition : TransitionView
    {
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField] private TurnStartSaveFlowPostProcessor _turnStartSave;
        protected override IEnumerator GetRun()
        {
            yield return _turnStartSave.Restore();
            _trackedData.UseRewind();
        }
    }
}

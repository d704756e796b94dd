using System.Collections;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    /// <summary>
    /// Spends one rewind in the tracked data and does nothing else.
    /// </summary>
    internal class RewindTransition : TransitionView
    {
        [SerializeField] private UnitsTrackedData _trackedData;
        protected override IEnumerator GetRun()
        {
            _trackedData.UseRewind();
            yield break;
        }
    }
}

/*
 * Plays a narration warning when a player unit is targeted by a delayed hit through a status, at
 * most once for each unit kept in the warned list. Each pass first drops null entries from that
 * list. It then warns the first party unit that is targeted and not yet warned. If there is none,
 * it returns CoroutineHelper.NoWait. At most one unit is warned per pass.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class StatusTargetReactionFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private DelayedHitsListValue _delayedHits = default;

        [Header("Narration"), SerializeField] private MargaretReaction _warningReaction = default;
        [SerializeField] private CharacterNarrationFactory _narrationFactory = default;
        /// <summary>
        /// Passed to the narration factory with each warning line.
        /// </summary>
        [SerializeField] private bool _blockFlow = true;

        /// <summary>
        /// Kept across passes and created on first access with capacity 10.
        /// </summary>
        private List<CharacterInstance> _warnedUnits;

        private List<CharacterInstance> WarnedUnits => _warnedUnits ??= new List<CharacterInstance>(10);

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        /// <summary>
        /// Not an iterator: the clean-up and search run during the call itself, and only Warn's
        /// work is deferred.
        /// </summary>
        private IEnumerator PostProcess()
        {
            // Walks backwards so that RemoveAt does not skip entries.
            for (var i = WarnedUnits.Count - 1; i >= 0; i--)
                if (WarnedUnits[i].IsNull())
                    WarnedUnits.RemoveAt(i);

            foreach (CharacterInstance unit in _playerParty.Instances)
            {
                if (_delayedHits.IsTargettedViaStatus(unit) && !WarnedUnits.Contains(unit))
                    return Warn(unit);
            }

            return CoroutineHelper.NoWait;
        }

        private IEnumerator Warn(CharacterInstance unit)
        {
            // The unit is recorded before a line is fetched, so it counts as warned even when no
            // line is available.
            WarnedUnits.Add(unit);
            if (_warningReaction.TryGetLine(out var localizedString))
                yield return _narrationFactory.PlayMargaretText(unit, localizedString, _blockFlow);
        }
    }
}

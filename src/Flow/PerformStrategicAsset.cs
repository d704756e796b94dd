/*
 * Uses the selected strategic asset once the shared context has been prepared for it and
 * validated. It clears the context's view, plays an optional narration reaction and audio, then
 * uses the asset, cleans it up and cleans its preparation. When the asset is the configured extra
 * coin, an extra coin is spent in the tracked data, and after post-processing a dedicated line
 * plays at the first queued target or base. Finally the use is recorded as miscellaneous, the next
 * room may be revealed, and the context is reset with listeners notified.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Narration;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class PerformStrategicAsset : TransitionView
    {
        [Header("Selection")]
        [SerializeField] private SpecialActionProxyReference _selectedStrategicAsset;
        [SerializeField] private SpecialActionContextReference _context;

        [Header("Perform and PostProcess")]
        [SerializeField] private SpecialActionPostProcess _postProcess;
        [SerializeField] private TacticMapFlowManager _flow;

        [Header("Extra Coin")]
        [SerializeField] private SpecialActionProxy _extraCoin;
        [SerializeField] private Characters.UnitsTrackedData _unitsData;

        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _audioEvent;

        [Header("Narration")]
        [SerializeField] private StrategicAssetMargaretReactionTable _margaretReactions;
        [SerializeField] private CharacterNarrationFactory _narrationFactory;
        [SerializeField] private MargaretReaction _extraCoinUseReaction;

        private SpecialActionProxy StrategicAsset => _selectedStrategicAsset?.Object;

        protected override IEnumerator GetRun()
        {
            // All four conditions must hold. A context prepared for a different asset, or left
            // unvalidated, ends the run before any side effect.
            if (StrategicAsset.IsNull() || !_context.HasValue || _context.Object.selectedSpecialAction != StrategicAsset || !_context.Object.validated)
            {
                yield break;
            }
            _context.Object.ClearView();
            yield return MargaretReaction();

            _audioPlayer.Play(_audioEvent);
            yield return StrategicAsset.Use(_context.Object);
            _context.Object.hasBeenRun = true;
            yield return StrategicAsset.CleanUp(_context.Object);
            yield return StrategicAsset.CleanPrepare(_context.Object);

            // A reference comparison against the serialized extra coin asset. The same check below
            // decides whether the extra coin line plays.
            if (StrategicAsset == _extraCoin)
            {
                _unitsData.UseExtraCoin();
            }
            // Post-processing is optional here, unlike in PerformSpecialAction.
            if (_postProcess.IsNotNull())
            {
                yield return _postProcess.PostProcess(_context.Object);
            }

            if (StrategicAsset == _extraCoin && _extraCoinUseReaction.IsNotNull() && _extraCoinUseReaction.TryGetLine(out Tools.Localization.LocalizedStringHandler extraCoinLine))
            {
                // Queue index 0 picks the node where the line is spoken.
                Node closestDeployedNode = _context.Object.GetQueuedTargetOrBase(0);
                yield return _narrationFactory.PlayMargaretClosestUnit(closestDeployedNode, extraCoinLine, true);
            }

            _context.Object.tacticMap.RecordMisc();

            yield return _flow.TryRevealNextRoom();

            _context.Object.Reset();
            SAContext.onValueChanged?.Invoke();
        }

        /// <summary>
        /// Not an iterator, so the checks run when it is called. Without a table, a factory or an
        /// entry for the asset, it returns CoroutineHelper.NoWait instead of narration.
        /// </summary>
        private IEnumerator MargaretReaction()
        {
            if (_margaretReactions.IsNull() || _narrationFactory.IsNull() || !_margaretReactions.TryGetEntry(StrategicAsset, out Rentetor.Tools.Localization.LocalizedStringHandler line))
            {
                return CoroutineHelper.NoWait;
            }
            Node closestDeployedNode = _context.Object.GetQueuedTargetOrBase(0);
            return _narrationFactory.PlayMargaretClosestUnit(closestDeployedNode, line, false);
        }
    }
}

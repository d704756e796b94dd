/*
 * When the hovered node changes, it finds the first delayed hit whose area contains that node and
 * publishes it to a shared reference after a configurable delay. Stopping the pending wait on each
 * change means only the latest hover is published. The listener is registered in Awake and removed
 * in OnDestroy.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    internal class DelayedHitPopupActivationView : MonoBehaviour
    {
        [SerializeField]
        private DelayedHitsListValue _delayedHits;

        [SerializeField]
        private NodeReference _hoveredNode;

        [SerializeField]
        private DelayedHitReference _reference;

        [SerializeField]
        private FloatValueRef _setReferenceDelay;

        /// <summary>
        /// The delegate is cached so that the same instance is passed when listening and when
        /// unlistening.
        /// </summary>
        private System.Action OnNodeChangedCallback => _onNodeChangedCallback ??= OnNodeChanged;
        private System.Action _onNodeChangedCallback;

        private WaitForRentetorCoroutine _routine = null;

        private void Awake()
        {
            Register(true);
        }

        private void OnDestroy()
        {
            Register(false);
        }

        private void Register(bool toggle)
        {
            _hoveredNode.Listen(this, OnNodeChangedCallback, toggle);
        }

        private void OnNodeChanged()
        {
            var node = _hoveredNode.SafeGetObject();

            // The hit is null when no area contains the node, so the reference is cleared after
            // the delay.
            _delayedHits.TryGetHitContainingNode(node, out var hit);

            CoroutineHelper.SafeStopIfRunning(_routine);
            _routine = CoroutineHelper.StartCoroutine(WaitAndSet(hit));
        }

        private IEnumerator WaitAndSet(DelayedHit hit)
        {
            yield return new RentetorWaitForSeconds(_setReferenceDelay.SafeGetOrDefault());
            _reference.SafeSetObject(hit);
        }
    }
}

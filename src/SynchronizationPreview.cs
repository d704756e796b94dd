/*
 * When an attack would set off synchronized attacks from other characters, paints each of their
 * AoE and extra nodes. It also merges their hits into a shared AttackContext reference and
 * collects the attackers in a shared list that is tinted and refreshed. The triggering attack's
 * AoE nodes are cached so that NeedsRedraw reacts to AoE changes. OnClear undoes the tint,
 * refreshes the former attackers, empties the shared list and resets the merged attack.
 */
namespace Rentetor.ValleLia.TacticMap
{
    using System.Collections.Generic;
    using UnityEngine;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.ValleLia.TacticMap.Attack;
    using Rentetor.Tools;

    [AddComponentMenu("ValleLia/TacticMap/View/SynchronizationPreview")]
    internal class SynchronizationPreview : AttackView
    {
        [SerializeField] private SynchronizationPostProcessor _synchronization;
        [SerializeField] private Values.ColorValue _syncAttackersTint;
        [SerializeField] private CharacterInstanceList _syncAttackers;
        [SerializeField] private AttackContextReference _mergedSyncAttacks;
        [SerializeField] private PainterView _view;

        private List<Node> _cache;
        /// <summary>
        /// The cache is created lazily with room for 500 nodes.
        /// </summary>
        private List<Node> Cache => _cache ??= new List<Node>(500);
        
        /// <summary>
        /// Redraws whenever the current AoE nodes differ from the cached ones. The cache is filled
        /// only when anticipation succeeds.
        /// </summary>
        protected override bool NeedsRedraw(AttackContext attack) => !attack.AoeContext.Nodes.Identical(Cache);

        internal override void DrawAttack(AttackContext attack)
        {
            using (PoolableList<SSyncAction>.Pool(out var syncActions))
            {
                // Returning here leaves the cache, merged attack and attacker list untouched.
                if(_synchronization.TryAnticipateAllSynchronizedAttacks(attack, syncActions) == false)
                    return;

                var aoeContext = attack.AoeContext;

                // Nodes are appended rather than replaced, so the cache matches the AoE only if
                // OnClear emptied it before this draw.
                Cache.AddRange(aoeContext.Nodes);
                
                var mergedAttack = _mergedSyncAttacks.Object;
                // The merged attack is created once and published through the shared reference,
                // then reused and reset on later clears.
                if (mergedAttack == null) _mergedSyncAttacks.SetObject( mergedAttack = new AttackContext());
                
                foreach (var syncAction in syncActions)
                {
                    var actionAttack = syncAction.Attack;
                    if (actionAttack == null)
                        continue;

                    // Each attacker is listed at most once, even if it has several synchronized
                    // actions.
                    _syncAttackers.GetValue.AddNotNullNoDuplicate(actionAttack.Attacker);
                    mergedAttack.MergeHits(actionAttack);

                    using (actionAttack.PoolAoeAndExtras(out var actionNodes))
                    foreach (var node in actionNodes)
                    {
                        Draw(node, _view);
                    }
                }

                // Without a tint colour the attackers are still collected, but they are neither
                // tinted nor refreshed.
                if (_syncAttackersTint.IsNotNull())
                {
                    TintAttackers(true);
                    UpdateAttackers(_syncAttackers.GetValue);
                }
            }
        }

        protected override void OnClear()
        {
            base.OnClear();

            Cache.Clear();
            // The tint is removed while the list is still filled, because TintAttackers walks that
            // list.
            TintAttackers(false);
            // The pooled list is built from the attackers before Clear, so the refresh after
            // clearing reaches the characters that had been tinted.
            using (var previousAttackers = PoolableList<CharacterInstance>.Pool(_syncAttackers.GetValue))
            {
                _syncAttackers.Clear();
                UpdateAttackers(previousAttackers.List);
            }

            _mergedSyncAttacks.Object?.Reset();
        }

        private void TintAttackers(bool toggle)
        {
            foreach (var syncAttacker in _syncAttackers.GetValue)
            {
                if (syncAttacker.IsNull()) continue;
                syncAttacker.View.Depth.SetSyncPreview(toggle);
            }
        }

        private void UpdateAttackers(List<CharacterInstance> attackers)
        {
            foreach (var syncAttacker in attackers)
            {
                if (syncAttacker.IsNull()) continue;
                syncAttacker.CallUpdateCallback();
            }
        }
    }
}

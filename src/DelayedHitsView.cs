/*
 * Shows pending delayed hits on the tactic map and drives the attack preview for them.
 * FetchAndDraw drops hits with obsolete attackers, recomputes their target areas inside a
 * path-simulation scope, and paints them either as sprite tiles with optional animated materials
 * or as coloured nodes. Unless several paths are previewed, it then records the selected unit and
 * its target node, previews the hits that have an attacker and potential targets, and snapshots
 * the hits. NeedsRedraw compares that recorded state and snapshot against the current state.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.References;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Rentetor.ValleLia.TacticMap.WeaponDelayedHitShaderTable;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/View/DelayedHitsView")]
    internal class DelayedHitsView : SubGraphPainter
    {
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private AttackDamagePreview _attackPreview;
        [SerializeField]
        private DelayedHitsListValue _delayedHits;

        [SerializeField]
        private Color _color = Color.yellow;

        [SerializeField]
        private PathContextReference _pathPreview;
        [SerializeField]
        private CharacterInstanceReference _selectedUnit;

        [SerializeField]
        private SpriteRangeValue _spriteRange;
        [SerializeField]
        private WeaponDelayedHitShaderTable _shaderTable;

        /// <summary>
        /// Snapshot of the hits taken at the end of each FetchAndDraw that gets past the multi-path
        /// check. NeedsRedraw compares a fresh snapshot with it, and OnClear empties it.
        /// </summary>
        private List<DelayedHitData> _cache;
        private List<DelayedHitData> Cache => _cache ??= new List<DelayedHitData>(500);

        /// <summary>
        /// _unit and _latestPathTarget hold the selected unit and its target node as seen by the
        /// last FetchAndDraw that got past the multi-path check.
        /// </summary>
        private CharacterInstance _unit;
        private Node _latestPathTarget;

        protected override bool NeedsRedraw(Node target)
        {
            Node pathTarget = null;
            if (_pathPreview.SafeTryGetFirstPath(out PathContext path)) 
            {
                pathTarget = path.Target;

                // A previewed path whose owner is targeted through a status always forces a
                // redraw.
                if (_delayedHits.IsTargettedViaStatus(path.Owner))
                    return true;
            }

            // Redraws when the selection changed, or when the previewed target moved into, out of,
            // or between delayed-hit areas compared with the recorded target. With no path,
            // pathTarget is null and counts as outside every area.
            if (_unit != _selectedUnit.Object || 
                IsInDelayedHitAoe(pathTarget, out DelayedHit hit) != IsInDelayedHitAoe(_latestPathTarget, out DelayedHit propHit)
                || hit != propHit)
                return true;

            using (PoolableList<DelayedHitData>.Pool(out List<DelayedHitData> cache))
            {
                foreach (DelayedHit delayedHit in _delayedHits.Hits)
                {
                    cache.Add(new DelayedHitData(delayedHit));
                }
                // Otherwise the current hits are turned into DelayedHitData snapshots and compared
                // with the cached ones.
                return !Cache.Identical(cache);
            }
        }

        internal override void FetchAndDraw()
        {
            // Hits with obsolete attackers are dropped before anything is computed or drawn.
            _delayedHits.ClearObsoleteAttackers();

            // Target areas are recomputed inside a scope that simulates the selected unit's single
            // previewed path, if there is one. The scope ends as soon as the call returns.
            using (GetPathSimulation())
            {
                _attackPreview.RecomputeDHsWithTargetAOEs(_flow.TacticMap, _delayedHits.Hits);
            }

            if (_spriteRange.IsNotNull())
            {
                DrawSpriteRange();
            }
            else
            {
                DrawDelayedHits();
            }

            // With several previewed paths, the recorded state, the hit preview and the snapshot
            // are left unchanged.
            if (_pathPreview.Count() > 1)
                return;

            // The target is the selected unit's node, replaced by its previewed path's target when
            // such a path exists. It starts as null when no unit is selected.
            Node target = _selectedUnit.Object?.CurrentNode;
            if (_pathPreview.TryGetPath(_selectedUnit.Object, out PathContext pathContext))
                target = pathContext.Target;

            _unit = _selectedUnit.Object;
            _latestPathTarget = target;

            using (GetPathSimulation())
            {
                // Only hits that have an attacker and whose nodes hold potential targets are
                // previewed. The pooled list goes back to its pool when the using block ends.
                using (GetHitsWithTargets(out List<DelayedHit> dhsWithTarget))
                {
                    using (PoolableList<DelayedHit>.Pool(out List<DelayedHit> propagated))
                    {
                        _attackPreview.PreviewDH(_flow.TacticMap, dhsWithTarget);
                        propagated.FreeAndClear();
                    }
                }
            }

            foreach (DelayedHit delayedHit in _delayedHits.Hits)
            {
                Cache.Add(new DelayedHitData(delayedHit));
            }
        }

        protected override void OnClear()
        {
            _attackPreview.ClearDHs();
            Cache.Clear();
        }

        /// <summary>
        /// Simulates the previewed path only when exactly one path is shown and it belongs to the
        /// selected unit. Otherwise a scope without a path is returned, so callers can always wrap
        /// it in a using block.
        /// </summary>
        private SimulatePathScope GetPathSimulation()
        {
            if (_pathPreview.Count() == 1 &&
                _pathPreview.TryGetPath(_selectedUnit.Object, out PathContext pathContext))
            {
                return SimulatePathScope.Pool(pathContext);
            }
            return SimulatePathScope.Pool();
        }

        private void DrawDelayedHits()
        {
            foreach (DelayedHit delayedHit in _delayedHits.Hits)
            {
                foreach (Node node in delayedHit.nodes)
                {
                    // A hit's own colour is used when it is set. The default colour falls back to
                    // the view's colour.
                    Color color = delayedHit.color != default(Color) ? delayedHit.color : _color;
                    Draw(node, color);
                }
            }
        }

        private void DrawSpriteRange()
        {
            foreach (DelayedHit delayedHit in _delayedHits.Hits)
            {
                DrawDelayedHit(delayedHit);
            }
        }

        private void DrawDelayedHit(DelayedHit delayedHit)
        {
            // Animated materials are set up once per hit. The first time, a copy of the configured
            // material is made for that hit and the config's animation is bound to it. PlayAnim is
            // called for as long as AnimPlayed stays false.
            if (delayedHit.weaponSheet.IsNotNull() && !delayedHit.AnimPlayed)
            {
                if (delayedHit.material.IsNull() &&
                    _shaderTable.TryGet(delayedHit.weaponSheet, out ShaderConfig config))
                {
                    Material material = new Material(config.Material);
                    delayedHit.material = material;
                    delayedHit.anim = config.Animation?.PlayAnim(delayedHit, material);
                }

                delayedHit.PlayAnim();
            }

            foreach (Node node in delayedHit.nodes)
            {
                // For each node, the sprite range fills sprites from a neighbour cache built
                // against the hit's own nodes. The cache is returned to its pool after drawing.
                using (NeighborsCache nearby = NeighborsCache.Pool(node, delayedHit.nodes, false))
                {
                    DrawSprites(node, nearby, _spriteRange.GetValue, delayedHit.material);
                }
            }
        }

        private void DrawSprites(Node node, NeighborsCache cache, SpriteRange range, Material material = null)
        {
            using (PoolableList<SSprite> poolable = PoolableList<SSprite>.Pool())
            {
                List<SSprite> sprites = poolable.List;
                range.FillSprites(cache, sprites);

                foreach (SSprite sprite in sprites)
                {
                    Draw(node, sprite.sprite, sprite.flipX, sprite.flipY, sprite.color, material);
                }
            }
        }

        /// <summary>
        /// Returns the first hit whose nodes contain the given node; a null node matches none.
        /// </summary>
        private bool IsInDelayedHitAoe(Node node, out DelayedHit hit)
        {
            if (node == null) 
            {
                hit = null; 
                return false;
            }

            foreach (DelayedHit delayedHit in _delayedHits.Hits)
            {
                if (delayedHit.nodes.Contains(node))
                {
                    hit = delayedHit;
                    return true;
                }
            }

            hit = null;
            return false;
        }

        /// <summary>
        /// The caller owns the returned pooled wrapper and must dispose it to release
        /// dhsWithTargets.
        /// </summary>
        private PoolableList<DelayedHit> GetHitsWithTargets(out List<DelayedHit> dhsWithTargets)
        {
            PoolableList<DelayedHit> propagated = PoolableList<DelayedHit>.Pool(out dhsWithTargets);
            foreach (DelayedHit dh in _delayedHits.Hits)
            {
                if (dh.attacker.IsNotNull() && _flow.TacticMap.HasPotentialTargets(dh.nodes))
                {
                    dhsWithTargets.Add(dh);
                }
            }

            return propagated;
        }
    }
}

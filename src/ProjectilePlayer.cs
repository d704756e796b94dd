/*
 * Plays the visuals of an attack on the tactic map: a single projectile's flight and impact, or a
 * row of tiled effects laid along the attack's reach. Static entry points find a scene instance
 * through a lazily cached lookup. They hand back the instance's coroutine, or null and an error
 * log when no instance exists. A projectile is taken from a pool, flown, and returned to the pool.
 * Its impact effects and the composite impact are then started as separate coroutines. Shots that
 * do not apply damage are put on a preview layer, so preview and real shots are rendered apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class ProjectilePlayer : MonoBehaviour
    {
        /// <summary>
        /// Sorting order given to impact effects and to the composite impact.
        /// </summary>
        [SerializeField] private int _sortingOrder = 1;
        [SerializeField] private ProjectilePooler _pooler;
        [SerializeField] private WeaponFxTable _fxTable;
        [SerializeField] private string _fxLayer;
        [SerializeField] private Tools.References.LayerReference _previewGameobjectLayer;
        [SerializeField] private CompositeImpactFx _compositeImpact;

        /// <summary>
        /// Cached scene instance shared by every static accessor below.
        /// </summary>
        private static ProjectilePlayer _player;
        private static ProjectilePlayer Player
        {
            get
            {
                // On a cache miss the scene is searched again, and the result is stored even when
                // nothing is found, so later calls keep searching until an instance exists.
                if (_player.IsNotNull())
                    return _player;

                return _player = FindObjectOfType<ProjectilePlayer>();
            }
        }

        /// <summary>
        /// The effect config is looked up from weapon, direction and attacker; with no match the
        /// coroutine ends at once and nothing is drawn. The projectile is released to the pool
        /// right after its flight, before the impact effects start.
        /// </summary>
        internal IEnumerator Fire(SProjectile p)
        {
            WeaponSheet sheet = p.sheet;
            Pathfinding.EDirection direction = p.direction;
            CharacterSheet attacker = p.attacker;
            bool applyDamage = p.applyDamage;
            Vector3 origin = p.origin;
            Vector3 target = p.target;
            
            if (!_fxTable.TryGetProjectileConfig(sheet, direction, out PoolableProjectileConfig projectileConfig, attacker))
                yield break;

            ProjectileInstance projectile = _pooler.Get();
            // Damaging shots go on layer 0; preview shots go on the configured preview layer.
            projectile.gameObject.layer = applyDamage ? 0 : _previewGameobjectLayer.Layer;
            yield return projectile.Fire(projectileConfig, origin, target, direction);
            _pooler.Free(projectile);
            // The impact effect configs are built from projectileConfig here, synchronously,
            // before the config is freed on the next line.
            PlayImpactFx(projectileConfig, direction, target, applyDamage, p.attack);
            
            projectileConfig.Free();
        }
        
        /// <summary>
        /// Builds every tile's effect first, waits the configured frames, then plays them all at
        /// once. When the attack reaches no nodes, the count is 0, so an empty list is played after
        /// the wait.
        /// </summary>
        internal IEnumerator TilingFx(AttackContext attack)
        {
            if (!_fxTable.TryGetTilingFxConfig(attack.Weapon.Sheet, attack.Direction, out PoolableTilingFxConfig config))
                yield break;

            using (PoolableList<FxConfig> fxConfigs = PoolableList<FxConfig>.Pool())
            {
                Vector3 current = attack.Origin.ElevatedPosition;
                int count = GetTilingCount(attack, config);
                // Positions accumulate: each tile sits at the previous tile's position plus its
                // own offset, starting from the origin's elevated position.
                for (int i = 0, max = count; i < max; i++)
                {
                    Vector3 offset = config.GetOffset(i);
                    FxHandle fxHandle = config.fx;
                    int fxOrder = 0;

                    // The last tile switches to the tip effect and tip offset and is drawn one
                    // order higher, but only when a distinct tip effect is configured.
                    if (i == count - 1 && config.fx != config.tipFx)
                    {
                        fxHandle = config.tipFx;
                        offset = config.tipOffset;
                        fxOrder = 1;
                    }

                    current += offset;
                    fxConfigs.List.Add(fxHandle.Get(current, config.flipX, order: fxOrder, layer: _fxLayer));
                }

                yield return Tick.WaitForFrames(config.framesBeforeFire);
                
                yield return FxPlayer.PlayParallel(fxConfigs.List);
                
                config.Free();
            }
        }

        /// <summary>
        /// Returns null when no player exists. Unity treats a yielded null as a one-frame wait, so
        /// a caller yielding on the result continues after one frame without any visuals.
        /// </summary>
        internal static IEnumerator FireProjectile(SProjectile projectile)
        {
            ProjectilePlayer player = Player;

            if (player.IsNull())
            {
                Debug.LogError("Can't find the ProjectilePlayer");
                return null;
            }

            return player.Fire(projectile);
        }

        #region TILING
        
        internal static IEnumerator PlayTilingFx(AttackContext attack)
        {
            ProjectilePlayer player = Player;

            if (player.IsNull())
            {
                Debug.LogError("Can't find the ProjectilePlayer");
                return null;
            }

            return player.TilingFx(attack);
        }

        private IEnumerable<string> GetLayers()
        {
            foreach (SortingLayer layer in SortingLayer.layers)
                yield return layer.name;
        }

        /// <summary>
        /// Counts how many tilingOffset steps it takes for the summed offset to reach the distance
        /// from the origin to the farthest node in range. Example: distance 3 along x with offset
        /// (1,0,0) gives squared lengths 0, 1, 4 below 9, then 9 stops the loop, so the count is 3.
        /// </summary>
        private int GetTilingCount(AttackContext attack, PoolableTilingFxConfig config)
        {
            Vector3 start = attack.Origin.ElevatedPosition;
            Vector3 end;
            // The pooled node list is only valid inside this using block, so the far position is
            // read before it ends.
            using (attack.RangeContext.PoolNodes(attack.Direction, out List<Node> aoeNodes))
            {
                if (aoeNodes.IsNullOrEmpty())
                    return 0;

                end = aoeNodes.GetFarthestInRange(attack.Origin).ElevatedPosition;
            }

            int count = 0;
            Vector3 diff = end - start;
            Vector3 diffFromStart = new Vector3(0, 0, 0);

            // The cap of 100 bounds the loop, for example when tilingOffset is zero and the summed
            // length never grows.
            while (diffFromStart.sqrMagnitude < diff.sqrMagnitude && count < 100)
            {
                diffFromStart += config.tilingOffset;
                count++;
            }

            return count;
        }

        #endregion

        /// <summary>
        /// Each valid impact handle is played at the target and flipped to match the attack
        /// direction. Invalid handles are skipped. The composite impact over the AoE nodes is
        /// started even when the config has no impact effects.
        /// </summary>
        private void ImpactFx(PoolableProjectileConfig projectileConfig,
            EDirection direction,
            Vector3 target,
            bool applyDamage,
            AttackContext attack)
        {
            if (!projectileConfig.impactFx.IsNullOrEmpty())
            {
                // Passed as hideLayer, using the same damage/preview split as the projectile
                // itself.
                int layer = applyDamage ? 0 : _previewGameobjectLayer.Layer;
                foreach (FxHandle fxHandle in projectileConfig.impactFx)
                {
                    if (!fxHandle.IsValid)
                        continue;
                    
                    bool flip = CharacterInstanceView.GetFlip(direction);

                    CoroutineHelper.StartCoroutine(FxPlayer.Play(
                        fxHandle.Get(target,
                            flip: flip,
                            order: _sortingOrder, 
                            layer: _fxLayer,
                            hideLayer: layer)));
                }
            }

            CoroutineHelper.StartCoroutine(_compositeImpact.Play(attack.Weapon?.Sheet, attack.Pivot, attack.AoeContext.Nodes, _fxLayer, _sortingOrder));
        }

        #region Static Accessors

        internal static void PlayImpactFx(PoolableProjectileConfig projectileConfig,
            EDirection direction,
            Vector3 target,
            bool applyDamage,
            AttackContext attack)
        {
            ProjectilePlayer player = Player;

            if (player.IsNull())
            {
                Debug.LogError("Can't find the ProjectilePlayer");
                return;
            }

            player.ImpactFx(
                projectileConfig: projectileConfig,
                direction: direction,
                target: target,
                applyDamage: applyDamage,
                attack: attack);
        }
        #endregion

        /// <summary>
        /// Closes the generic pooler over ProjectileInstance, giving the serialized _pooler field a
        /// concrete type to store.
        /// </summary>
        [Serializable]
        private class ProjectilePooler : BehaviourPooler<ProjectileInstance>
        {
            private ProjectilePooler(int count) : base(count)
            { }
        }
    }
}

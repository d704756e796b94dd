/*
 * Resolves flame and holy-fire props on the tactic map at the end of a turn, and also lets a moved
 * path trigger or preview the prop at its target node. At post-process time it pools every Flame
 * and HolyFire module and collects the nodes where a living member of the acting party, or on the
 * enemy turn the boss, stands on one of those props. It activates those nodes one after another.
 * It then advances every prop's turn counter and fades out each prop whose turn is over while a
 * burnt-ground sprite fades in on its node. A Flame attacks when it can build an attack. A
 * HolyFire heals an enemy or the boss standing on it and attacks otherwise. Enemy heal previews
 * are kept in a lazily created list until ClearPreview releases them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.FSM;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Made as an asset from the editor menu, so its scene collaborators, parties and tuning values
    /// all come from inspector references.
    /// </summary>
    [CreateAssetMenu(fileName = "FlameFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/FlameFlowPostProcessor")]
    internal class FlameFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterParty _enemyParty;

        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _postProcess;
        [SerializeField] private GroundSurfaceCache _groundSurfaceCache;
        [SerializeField] private AssetReferenceGameObject _groundImpactPrefabRef;
        [SerializeField] private AttackDamagePreview _attackPreview;

        [SerializeField] private HealManager _heal;
        [SerializeField] private Characteristic _damage;

        /// <summary>
        /// Both the prop deactivation and the burnt-surface fade-in use this duration, and they
        /// start together, so the two fades overlap for their whole length.
        /// </summary>
        [SerializeField] private float _crossFadeDuration = 1f;
        /// <summary>
        /// Only passed to TryGetSorting when choosing the sorting layer and order for the
        /// burnt-ground sprite.
        /// </summary>
        [SerializeField] private bool _spawnAboveCosmetic = true;

        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _flamesOutSfx;
        
        /// <summary>
        /// Heal contexts created by TryPreview for enemy owners. They stay prepared on the
        /// HealManager until ClearPreview cleans them.
        /// </summary>
        private List<HealContext> _healPreviews;
        
        private List<HealContext> HealPreviews => _healPreviews ??= new();
        
        /// <summary>
        /// Flame is checked before HolyFire, so a node holding both is handled only as a flame. A
        /// node with neither prop yields nothing.
        /// </summary>
        public IEnumerator TryActivate(Node node)
        {
            if (_flow.TacticMap.TryFindPropModule(node, out Flame flame))
            {
                yield return PerformAttack(flame);
            }
            else if (_flow.TacticMap.TryFindPropModule(node, out HolyFire holyFire))
            {
                yield return PerformAttack(holyFire);
            }
        }
        
        /// <summary>
        /// After the target activates, the history may end with the prop's attack logged right
        /// after this path's own entry. In that case the attack entry is dropped and the path entry
        /// is re-stamped with the player party, so the two show as one step. This only happens when
        /// the latest action can no longer be cancelled.
        /// </summary>
        public IEnumerator TryActivate(PathContext path)
        {
            yield return TryActivate(path.Target);
            List<TacticMapHistory.LogEntry> entries = path.Graph.History.Entries;
            if (entries.IsNullOrEmpty() == false && path.Graph.IsLatestActionCancellable() == false)
            {
                // The entry before the last is read at index Count - 2. With a single entry TryGet
                // fails and nothing merges. The path entry is matched to this path by comparing
                // its stored HashCode with path.GetHashCode().
                if (entries.Last().LogType == TacticMapHistory.ELogType.Attack && entries.TryGet(entries.Count - 2, out TacticMapHistory.LogEntry merge)
                    && merge.Path != null && merge.Path.HashCode == path.GetHashCode())
                {
                    entries.RemoveLast();
                    merge.Path.SetPlayerParty(path.Graph, _playerParty);
                    // Listeners are told about the changed entries only after the removal and
                    // re-stamp are both done.
                    path.Graph.History.CallUpdateCallback();
                }
            }
        }
        
        /// <summary>
        /// Runs under a SimulatePathScope for the path. Attack previews are shown and their
        /// contexts disposed at once. Heal contexts are kept alive, because the prepared heal stays
        /// visible until ClearPreview.
        /// </summary>
        public void TryPreview(PathContext path)
        {
            Node target = path.Target;
            using(SimulatePathScope.Pool(path))
            {
                if (_flow.TacticMap.TryFindPropModule(target, out Flame flame))
                {
                    if (flame.TryGetAttack(path.Graph, _attackFactory, out AttackContext attack))
                    {
                        _attackPreview.Preview(attack);
                        attack.Dispose();
                    }
                }
                else if (_flow.TacticMap.TryFindPropModule(target, out HolyFire holyFire))
                {
                    CharacterInstance owner = path.Owner;
                    // A player owner gets an attack preview. An enemy owner gets a heal preview
                    // for itself. Any other owner, or a player whose attack cannot be built, falls
                    // through the enemy check and gets no preview.
                    if (owner.IsPlayer() && holyFire.TryGetAttack(path.Graph, _attackFactory, out AttackContext attack))
                    {
                        _attackPreview.Preview(attack);
                        attack.Dispose();
                    }
                    else if (owner.IsEnemy())
                    {
                        HealContext healContext = GetHeal(holyFire, owner);
                        HealPreviews.Add(healContext);
                        _heal.PrepareHeal(healContext);
                    }
                }
            }
        }
        
        /// <summary>
        /// Cleans each heal prepared by TryPreview, then frees and empties the list. A second call
        /// finds an empty list and does nothing.
        /// </summary>
        public void ClearPreview()
        {
            foreach (HealContext healContext in HealPreviews)
            {
                _heal.CleanHeal(healContext);
            }
            HealPreviews.FreeAndClear();
        }
        
        /// <summary>
        /// Always returns true, so the routine runs even when the map has no flame props.
        /// </summary>
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        /// <summary>
        /// The pooled lists and the zoom scope are released only after the whole routine ends.
        /// Activations run one node at a time and all of them finish before TryDeactivate, so a
        /// prop whose turn ends still acts this turn.
        /// </summary>
        private IEnumerator PostProcess()
        {
            using (_flow.TacticMap.PoolPropModules(out List<Flame> flames))
            using (_flow.TacticMap.PoolPropModules(out List<HolyFire> holyFire))
            using (PoolTargetNodes(flames, holyFire, out List<Node> targetNodes))
            using (_flow.ResetZoomScope())
            {
                foreach (Node node in targetNodes)
                {
                    yield return TryActivate(node);
                }
                yield return TryDeactivate(flames, holyFire);
            }
        }
        
        /// <summary>
        /// The returned pool owns targetNodes, and the caller must dispose it. The three helper
        /// lists are freed before returning.
        /// </summary>
        private PoolableList<Node> PoolTargetNodes(List<Flame> flames, List<HolyFire> holyFire, out List<Node> targetNodes)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out targetNodes);
            using (PoolableList<Node>.Pool(out List<Node> propNodes))
            using (flames.PoolNodes(out List<Node> flameNodeCache))
            using (holyFire.PoolNodes(out List<Node> holyFireNodeCache))
            {
                flames.FillNodes(propNodes);
                holyFire.FillNodes(propNodes);
                FillTargetNodes(propNodes, flameNodeCache, holyFireNodeCache, targetNodes);
            }
            return pool;
        }

        /// <summary>
        /// A prop node becomes a target only when a living member of the acting party stands on it.
        /// On the enemy turn, one flame node and one holy-fire node that overlap the boss's
        /// occupied nodes are also added, skipping nulls and nodes already present.
        /// </summary>
        private void FillTargetNodes(List<Node> propNodes, List<Node> flames, List<Node> holyFire,
            List<Node> targetNodes)
        {
                CharacterParty party = _flow.IsPlayerTurn ? _playerParty : _enemyParty;
                foreach (CharacterInstance instance in party.Instances)
                {
                    if (instance.Alive && propNodes.Contains(instance.CurrentNode))
                    {
                        targetNodes.Add(instance.CurrentNode);
                    }
                }
                
                if (_flow.IsPlayerTurn == false && _flow.TacticMap.TryGetBoss(out BossInstance boss))
                {
                    using (boss.PoolNodes(_flow.TacticMap, out List<Node> bossNodes))
                    {
                        Node flameNode = flames.Intersect(bossNodes).First();
                        Node holyFireNode = holyFire.Intersect(bossNodes).First();
                        targetNodes.AddNotNullNoDuplicate(flameNode);
                        targetNodes.AddNotNullNoDuplicate(holyFireNode);
                    }
                }
        }
        
        /// <summary>
        /// Each prop's turn counter goes up by one. Props whose turn is over start their
        /// cross-fades concurrently. The sound plays once if any fade started. The camera then
        /// frames all fading nodes before the routine waits for every fade to end.
        /// </summary>
        private IEnumerator TryDeactivate(List<Flame> flames, List<HolyFire> holyFire)
        {
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (Flame flame in flames)
                {
                    flame.AddTurn(1);
                    if (flame.IsTurnOver())
                    {
                        nodes.Add(flame.Origin);
                        CoroutineHelper.StartAndAddRoutine(CrossFade(flame), routines);
                    }
                }
                
                foreach (HolyFire fire in holyFire)
                {
                    fire.AddTurn(1);
                    if (fire.IsTurnOver())
                    {
                        nodes.Add(fire.Origin);
                        CoroutineHelper.StartAndAddRoutine(CrossFade(fire), routines);
                    }
                }
                
                if (routines.IsNullOrEmpty() == false)
                {
                    _audioPlayer.SafePlay(_flamesOutSfx);
                }
                yield return _flow.FocusMultipleTargets(nodes, true);
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
        
        /// <summary>
        /// Deactivation and the burnt-surface fade-in are both started before either is awaited, so
        /// they run in parallel and the routine ends after the slower one.
        /// </summary>
        private IEnumerator CrossFade(Flame flame)
        {
            WaitForRentetorCoroutine deactivate = CoroutineHelper.StartCoroutine(flame.Deactivate(_crossFadeDuration));
            WaitForRentetorCoroutine surfaceFadeIn = CoroutineHelper.StartCoroutine(TryBurnSurface(flame.Origin, _crossFadeDuration));
            yield return deactivate;
            yield return surfaceFadeIn;
        }
        
        /// <summary>
        /// Same parallel deactivate-and-burn sequence as the Flame overload, for a HolyFire.
        /// </summary>
        private IEnumerator CrossFade(HolyFire flame)
        {
            WaitForRentetorCoroutine deactivate = CoroutineHelper.StartCoroutine(flame.Deactivate(_crossFadeDuration));
            WaitForRentetorCoroutine surfaceFadeIn = CoroutineHelper.StartCoroutine(TryBurnSurface(flame.Origin, _crossFadeDuration));
            yield return deactivate;
            yield return surfaceFadeIn;
        }
        
        /// <summary>
        /// Does nothing when there is no surface cache, no burn sprite for the node, no sorting for
        /// the node, or no room owning the node. Otherwise it spawns a ground-impact view in that
        /// room and fades its sprite from transparent to opaque over the given duration.
        /// </summary>
        private IEnumerator TryBurnSurface(Node node, float duration)
        {
            if (_groundSurfaceCache.IsNull())
            {
                yield break;
            }
            
            if (_groundSurfaceCache.TryGetBurnSurface(node, out AssetReferenceAtlasedSprite spriteRef) && spriteRef != null && _flow.TacticMap.TryGetSorting(node, _spawnAboveCosmetic, out string sortingLayer, out int sortingOrder))
            {
                TacticMapRoom room = _flow.TacticMap.GetNodeRoom(node);
                if (room.IsNull())
                {
                    yield break;
                }

                // Instantiates under the room's transform in local space (instantiateInWorldSpace
                // false) with handle tracking on (trackHandle true).
                AsyncOperationHandle<GameObject> groundImpactPrefabInstantiateOperation = Addressables.InstantiateAsync(_groundImpactPrefabRef, room.transform, false, true);
                yield return groundImpactPrefabInstantiateOperation;

                GroundImpactView instance = groundImpactPrefabInstantiateOperation.Result.GetComponent<GroundImpactView>();
                // The instantiate handle is stored on the view that came from it.
                instance.SetPrefabInstantiateOperation(groundImpactPrefabInstantiateOperation);
                instance.transform.position = node.ElevatedPosition;
                instance.SpriteRenderer.flipX = false;
                instance.SpriteRenderer.flipY = false;
                yield return instance.LoadSprite(spriteRef);
                // The burnt sprite is drawn at the node's sorting order plus a fixed offset from
                // FlamePostProcessor.
                instance.SpriteRenderer.SetSorting(sortingLayer, sortingOrder + FlamePostProcessor.SORTINGOFFSETBURNTGROUND);
                // Alpha is zeroed only after the sprite has loaded, and the fade to 1 starts from
                // there.
                instance.SpriteRenderer.SetAlpha(0f);
                yield return instance.SpriteRenderer.LerpAlpha(1f, duration);
            }
        }
        
        /// <summary>
        /// Self-directed attack from the flame. The post-process step runs only after the attack
        /// routine completes, and nothing happens if no attack can be built.
        /// </summary>
        private IEnumerator PerformAttack(Flame flame)
        {
            if (flame.TryGetAttack(_flow.TacticMap, _attackFactory, out AttackContext attack) == false)
            {
                yield break;
            }
            attack.SetDirection(EDirection.Self);
            yield return _attackManager.SafeAttack(attack);
            yield return _postProcess.SafePostProcess(attack);
        }
        
        /// <summary>
        /// An enemy on the prop gets a pooled heal context that is prepared, applied and disposed.
        /// A boss is healed directly by the amount. Otherwise the holy fire attacks.
        /// </summary>
        private IEnumerator PerformAttack(HolyFire fire)
        {
            if (_flow.TacticMap.TryFindEnemyOnNode(fire.Origin, out CharacterInstance enemy))
            {
                using (HealContext healContext = GetHeal(fire, enemy))
                {
                    _heal.PrepareHeal(healContext);
                    _heal.ApplyHeal(healContext);
                }
            }
            else if (_flow.TacticMap.TryGetBossOnNode(fire.Origin, out BossInstance boss))
            {
                int healAmount = GetHealAmount(fire);
                _heal.Heal(boss, healAmount);
            }
            else
            {
                yield return fire.PerformAttack(_flow.TacticMap, _attackFactory, _attackManager, _postProcess);
            }
        }

        /// <summary>
        /// The heal amount is the holy fire's value for the _damage characteristic.
        /// </summary>
        private int GetHealAmount(HolyFire holyFire)
        {
            return holyFire.GetCharacteristicValue(_damage);
        }
        
        /// <summary>
        /// Returns a pooled context owned by the caller, who must dispose it or, for previews,
        /// clean and free it.
        /// </summary>
        private HealContext GetHeal(HolyFire holyFire, CharacterInstance target)
        {
           int healAmount = GetHealAmount(holyFire);
           return HealContext.Pool(target, healAmount);
        }
    }
}

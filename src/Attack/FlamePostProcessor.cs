/*
 * Spawns burning terrain props on nodes hit by fire-related attacks, then chains combustion and
 * fire blast follow-ups. PostProcess picks either flame or holy fire for the attack's area and
 * appends the Combustion and FireBlast coroutines when their abilities are present. The generic
 * PostProcess loads the tile through Addressables and spawns a prop with the factory. It then
 * attaches the module built by a callback, GetFlame or GetHolyFire, which instantiates the visual
 * and starts its reveal. Every tile load handle is kept until ReleaseDependenciesImpl releases
 * them all.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FlamePostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/FlamePostProcessor")]
    public class FlamePostProcessor : AttackPostProcessor
    {
        /// <summary>
        /// Added to the node's sorting order so the flame draws above that node's content.
        /// </summary>
        public const int SORTINGOFFSETFLAME = 6;
        public const int SORTINGOFFSETBURNTGROUND = 5;

        [SerializeField]
        private int _turns = 4;
        [SerializeField]
        private int _holyFireTurns = 4;
        [SerializeField]
        private bool _spawnAboveCosmetic = true;
        [SerializeField]
        private string _combustionFeedback = "Combustion";
        [SerializeField]
        private string _fireBlastFeedback = "Fire blast";

        [SerializeField]
        private TacticMapFactory _tacticMapFactory;

        [Header("Flame"), SerializeField]
        private Abilities.Ability _flame;

        [SerializeField]
        private Fx.FxHandle _flameAnim;
        [SerializeField]
        private Tools.Audio.AudioEvent _flameSfx;
        [SerializeField]
        private AssetReferenceT<LevelBuilding.MsTile> _flameTileRef;
        [SerializeField]
        private ValleLia.Weapons.WeaponSheet _flameWeapon;
        [SerializeField]
        private AssetReferenceGameObject _flamePrefabRef;

        [Header("Holy Fire"), SerializeField]
        private Abilities.Ability _holyFire;
        [SerializeField]
        private Fx.FxHandle _holyFireAnim;
        [SerializeField]
        private ValleLia.Weapons.WeaponSheet _holyFireWeapon;
        [SerializeField]
        private AssetReferenceGameObject _holyFirePrefabRef;
        [SerializeField]
        private AssetReferenceT<LevelBuilding.MsTile> _holyFireTileRef;

        [Header("Bosses"), SerializeField]
        private List<LevelBuilding.BossSheet> _forbiddenBosses;

        [Header("Combustion"), SerializeField]
        private Abilities.Ability _combustion;
        [SerializeField]
        private Abilities.Ability _combustionLV2;
        [SerializeField]
        private ValleLia.Weapons.AoEPatron _combustionAoe;
        [SerializeField]
        private Fx.FxHandle _combustionFxUl;
        [SerializeField]
        private Fx.FxHandle _combustionFxOl;
        [SerializeField]
        private Tools.Audio.AudioPlayer _audioPlayer;
        [SerializeField]
        private Tools.Audio.AudioEvent _combustionSfx;

        [Header("Fire blast"), SerializeField]
        private Abilities.Ability _fireBlast;

        /// <summary>
        /// Grows by one handle for each spawned prop and stays filled until ReleaseDependenciesImpl
        /// releases and clears it.
        /// </summary>
        private List<AsyncOperationHandle<LevelBuilding.MsTile>> _tileLoadOperations = new List<AsyncOperationHandle<LevelBuilding.MsTile>>();

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            // Flame and holy fire are exclusive, and flame wins when the attack has both
            // abilities.
            if (attack.HasAbility(_flame))
            {
                postProcess = PostProcess<Props.Flame>(attack, _flameTileRef, attack.AoeContext.Nodes, GetFlame);
            }
            else if (attack.HasAbility(_holyFire))
            {
                postProcess = PostProcess<Props.HolyFire>(attack, _holyFireTileRef, attack.AoeContext.Nodes, GetHolyFire);
            }

            if (attack.HasAbility(_combustion) || attack.HasAbility(_combustionLV2))
            {
                postProcess = postProcess.Append(Combustion(attack));
            }
            if (attack.HasAbility(_fireBlast))
            {
                postProcess = postProcess.Append(FireBlast(attack));
            }

            // True whenever any of the three parts produced a coroutine.
            return postProcess != null;
        }

        /// <summary>
        /// Blocks on WaitForCompletion, so the prefab instance exists when the method returns. If
        /// the prefab lacks a FlameInstance, the operation is released and null is returned.
        /// Otherwise the instance keeps the operation handle and sorts above the node, for example
        /// at order 16 for a node at order 10.
        /// </summary>
        internal Props.FlameInstance Get(TacticMapGraph graph, Pathfinding.Node node)
        {
            var asyncOperation = Addressables.InstantiateAsync(_flamePrefabRef);
            asyncOperation.WaitForCompletion();
            var instance = asyncOperation.Result.GetComponent<Props.FlameInstance>();
            var animation = Fx.FxPlayer.GetAnimation(_flameAnim);
            if (instance.IsNotNull())
            {
                instance.SetPrefabInstantiateOperation(asyncOperation);
                instance.Init(node, _flameWeapon, animation);
                if (graph.TryGetSorting(node, _spawnAboveCosmetic, out string sortingLayer, out int sortingOrder))
                {
                    instance.Renderer.SetSorting(sortingLayer, sortingOrder + SORTINGOFFSETFLAME);
                }
            }
            else
            {
                Addressables.Release(asyncOperation);
            }
            return instance;
        }

        /// <summary>
        /// Works like Get for the holy fire prefab, but does not check whether the component was
        /// found.
        /// </summary>
        internal Props.HolyFireInstance GetHolyFireInstance(TacticMapGraph graph, Pathfinding.Node node)
        {
            var asyncOperation = Addressables.InstantiateAsync(_holyFirePrefabRef);
            asyncOperation.WaitForCompletion();
            var instance = asyncOperation.Result.GetComponent<Props.HolyFireInstance>();
            var animation = Fx.FxPlayer.GetAnimation(_holyFireAnim);
            instance.SetPrefabInstantiateOperation(asyncOperation);
            instance.Init(node, _holyFireWeapon, animation);
            if (graph.TryGetSorting(node, _spawnAboveCosmetic, out string sortingLayer, out int sortingOrder))
            {
                instance.Renderer.SetSorting(sortingLayer, sortingOrder + SORTINGOFFSETFLAME);
            }
            return instance;
        }
        protected override void ReleaseDependenciesImpl()
        {
            base.ReleaseDependenciesImpl();
            foreach (var operation in _tileLoadOperations)
            {
                Addressables.Release(operation);
            }
            _tileLoadOperations.Clear();
        }

        /// <summary>
        /// Nodes with a hole, nodes holding a listed boss, and nodes where
        /// TryClearTerrainAlteration&lt;T&gt; succeeds get no new prop. Each remaining node waits
        /// for its own tile load before the prop is spawned, so spawning runs one node at a time.
        /// The sound plays at the nodes' barycentre whenever the list is non-empty, even if every
        /// node was skipped, and the coroutine ends when all reveals have finished.
        /// </summary>
        private IEnumerator PostProcess<T>(AttackContext attack, AssetReferenceT<LevelBuilding.MsTile> tile, List<Pathfinding.Node> nodes, System.Func<AttackContext, Pathfinding.Node, List<Helpers.Coroutines.WaitForRentetorCoroutine>, Props.PropModule> getModule) where T : Props.ITerrainAlteration
        {
            using (Tools.PoolableList<Helpers.Coroutines.WaitForRentetorCoroutine>.Pool(out var reveals))
            {
                foreach (var node in nodes)
                {
                    if (attack.Graph.HasPropModule<Props.Hole>(node))
                    {
                        continue;
                    }

                    if (attack.Graph.TryGetBossOnNode(node, out var boss) && _forbiddenBosses.Contains(boss.Sheet))
                    {
                        continue;
                    }

                    if (attack.Graph.TryClearTerrainAlteration<T>(node))
                    {
                        continue;
                    }

                    var tileLoadOperation = Addressables.LoadAssetAsync<LevelBuilding.MsTile>(tile.RuntimeKey);
                    _tileLoadOperations.Add(tileLoadOperation);
                    yield return tileLoadOperation;

                    var prop = _tacticMapFactory.SpawnProp(attack.Graph, node);
                    prop.SetTile(tileLoadOperation.Result);
                    var module = getModule.Invoke(attack, node, reveals);
                    prop.AddModule(module);
                }

                if (!nodes.IsNullOrEmpty())
                {
                    _audioPlayer.SafePlay(_flameSfx, nodes.Barycentre());
                }
                yield return Helpers.Coroutines.CoroutineHelper.WaitForRoutines(reveals);
            }
        }

        /// <summary>
        /// The level 2 ability always triggers. Level 1 needs at least one enemy or boss killed by
        /// the attack chain. Flames are spawned on the combustion area around the attack origin.
        /// </summary>
        public System.Collections.IEnumerator Combustion(AttackContext attack)
        {
            if (attack.HasAbility(_combustionLV2) || attack.CountEnemiesOrBossKilledRecursive() > 0)
            {
                attack.Attacker.FxUnderlay(_combustionFxUl);
                attack.Attacker.FxOverlay(_combustionFxOl);
                _audioPlayer.SafePlay(_combustionSfx, attack.Attacker.transform);
                using (attack.Graph.PoolAoeNodes(_combustionAoe, attack.Origin, Pathfinding.EDirection.None, out var nodes))
                {
                    // Started as a separate coroutine so the feedback popup plays while the flames
                    // spawn. The pooled node list stays alive until the wait on the flames
                    // completes.
                    var flames = Helpers.Coroutines.CoroutineHelper.StartCoroutine(PostProcess<Props.Flame>(attack, _flameTileRef, nodes, GetFlame));

                    if (!nodes.IsNullOrEmpty() && !_combustionFeedback.IsNullOrWhitespace())
                    {
                        yield return CharacterFeedback.FeedbackAbility(_combustionFeedback, attack.Origin.ElevatedPosition, _combustion);
                    }

                    yield return flames;
                }
            }
        }
        /// <summary>
        /// Not an iterator, so the flame coroutine starts as soon as PostProcess calls this method,
        /// not when the appended chain reaches it. The first attack with a kill count above zero
        /// spreads flames over the main attack area. Otherwise the result is null.
        /// </summary>
        private IEnumerator FireBlast(AttackContext attack)
        {
            using (attack.PoolTargetsKilledCountPerAttackRecursive(out var killedTargetsPerAttack))
            {
                foreach (var entry in killedTargetsPerAttack)
                {
                    if (entry.Value > 0)
                    {
                        return Helpers.Coroutines.CoroutineHelper.StartCoroutine(PostProcess<Props.Flame>(attack, _flameTileRef, attack.AoeContext.Nodes, GetFlame));
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The flame lasts the configured number of turns and records the attacker's unique id,
        /// which is null when the attack or attacker is null. The reveal starts immediately and is
        /// added to the routine list the caller waits on.
        /// </summary>
        private Props.Flame GetFlame(AttackContext attack,
                                    Pathfinding.Node node,
                                    List<Helpers.Coroutines.WaitForRentetorCoroutine> routines)
        {
            var instance = Get(attack.Graph, node);

            var flame = new Props.Flame(instance, _turns, attack?.Attacker?.UniqueId);
            Helpers.Coroutines.CoroutineHelper.StartAndAddRoutine(Reveal(instance), routines);
            return flame;
        }

        /// <summary>
        /// Holy fire records no attacker id and uses its own turn count.
        /// </summary>
        private Props.HolyFire GetHolyFire(AttackContext attack,
                                          Pathfinding.Node node,
                                          List<Helpers.Coroutines.WaitForRentetorCoroutine> routines)
        {
            var instance = GetHolyFireInstance(attack.Graph, node);

            var flame = new Props.HolyFire(instance, _holyFireTurns);
            Helpers.Coroutines.CoroutineHelper.StartAndAddRoutine(Reveal(instance), routines);
            return flame;
        }

        /// <summary>
        /// Skipped outside play mode and when Get returned null. Otherwise the reveal waits 0.1
        /// seconds before playing.
        /// </summary>
        private IEnumerator Reveal(Props.FlameInstance instance)
        {
            if (Tools.ApplicationUtility.IsEditorNotPlaying() || instance.IsNull())
            {
                yield break;
            }
            yield return new Helpers.Coroutines.RentetorWaitForSeconds(0.1f);
            yield return instance.Reveal();
        }
        private IEnumerator Reveal(Props.HolyFireInstance instance)
        {
            yield return new Helpers.Coroutines.RentetorWaitForSeconds(0.1f);
            yield return instance.Reveal();
        }
    }
}

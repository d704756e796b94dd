/*
 * Handles land mines, and electric mines, around movement. After a path, the post-process step
 * checks whether any mine will explode; if one will, it runs every mine's TryExplode in turn. The
 * FillAttacks methods gather the same kind of attacks without running them. TryActivate and
 * Explode detonate player mines whose area covers an enemy, focusing the camera first. When an
 * enemy's special-action move starts inside an electric mine's area, it is recorded in the tracked
 * units data.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "LandMinePathPostProcessor", menuName = "ValleLia/TacticMap/PathPostProcess/LandMinePathPostProcessor")]
    public class LandMinePathPostProcessor : PathPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AoeComputer _aoeComputer;
        [SerializeField] private UnitsTrackedData _unitsData;

        // External Use --------------------------------------------

        public void FillAttacks(TacticMapGraph graph, Node target, List<AttackContext> attacks)
        {
            // A null list, a null target or a target node with no land mine adds nothing.
            if (attacks == null || target == null || !graph.TryFindPropModule(target, out LandMine landMine))
            {
                return;
            }

            if (landMine.TryGetAttack(graph, _attackFactory, out var attack))
            {
                attacks.Add(attack);
            }
        }

        public void FillAttacks(PathContext path, List<AttackContext> attacks)
        {
            if (attacks == null || path == null)
            {
                return;
            }

            // Every land mine on the graph is checked against the path, and each mine that yields
            // an attack adds one entry.
            using (path.Graph.PoolPropModules(out List<LandMine> pLandMines))
            {
                foreach (var landMine in pLandMines)
                {
                    if (landMine.TryGetAttack(path, _attackFactory, out var attack))
                    {
                        attacks.Add(attack);
                    }
                }
            }
        }

        public bool WillExplodeTurnStart(TacticMapGraph graph, LandMine mine)
        {
            // True only when the mine has an owner, that owner is a player and at least one target
            // stands in the mine's area.
            return mine.TryGetOwner(graph, out CharacterInstance owner) && owner.IsPlayer() && mine.HasTargetsInAoe(graph, _attackFactory);
        }

        public IEnumerator Explode(TacticMapGraph graph, LandMine mine)
        {
            // The camera focus finishes before the explosion starts.
            yield return _flow.FocusNode(mine.Origin);

            yield return mine.Explode(graph, _attackFactory, _attackManager, _attackPostProcess);
        }

        public IEnumerator TryActivate(CharacterInstance enemy)
        {
            using (_flow.TacticMap.PoolPropModules(out List<LandMine> pLandMine))
            {
                foreach (var mine in pLandMine)
                {
                    // Once the enemy is dead, no further mines are checked.
                    if (!enemy.Alive) { yield break; }

                    if (mine.IsPlayerMine(_flow.TacticMap))
                    {
                        using (mine.PoolAoeNodes(_flow.TacticMap, _aoeComputer, out var pAoeNodes))
                        {
                            if (pAoeNodes.Contains(enemy.CurrentNode))
                            {
                                //For some reason without the explicit use of the flow manager tactic map, we don't have the same tactic map as the rest
                                yield return Explode(_flow.TacticMap, mine);
                                // Moves on to the next mine, so several mines can explode on the
                                // same enemy in one call.
                                continue;
                            }
                        }
                    }
                }
            }
        }

        // PathPostProcessor Methods -------------------------------

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            using (path.Graph.PoolPropModules(out List<LandMine> pLandMines))
            {
                // One mine that will explode is enough to return the coroutine, and that coroutine
                // then gives every mine a chance to explode.
                postProcess = null;

                foreach (var mine in pLandMines)
                {
                    if (mine.WillExplode(path, _attackFactory))
                    {
                        postProcess = PostProcess(path);
                        return true;
                    }
                }

                return false;
            }
        }

        // ----------------------------------------------------------
        // --- Implementation ---------------------------------------
        private IEnumerator PostProcess(PathContext path)
        {
            // The move is recorded before any explosion, so the record depends only on the path's
            // origin.
            RecordMovedInMine(path);

            using (path.Graph.PoolPropModules(out List<LandMine> pLandMines))
            {
                // Mines are handled one after another, and each explosion finishes before the next
                // mine is tried.
                foreach (var mine in pLandMines)
                {
                    // Try explode
                    yield return mine.TryExplode(path, _attackFactory, _attackManager, _attackPostProcess);
                }
            }
        }

        private void RecordMovedInMine(PathContext path)
        {
            // Only enemy moves flagged as special actions are recorded.
            if (!path.SpecialAction || !path.Owner.IsEnemy())
            {
                return;
            }

            using (path.Graph.PoolPropModules(out List<ElectricMine> pElectrics))
            {
                foreach (var electricMine in pElectrics)
                {
                    using (electricMine.PoolAoeNodes(path.Graph, _aoeComputer, out var pAoeNodes))
                    {
                        // Check AOE :
                        if (pAoeNodes.Contains(path.Origin))
                        {
                            // Returns on the first match, so a move is recorded once even when
                            // several electric mine areas contain the origin.
                            _unitsData.RecordMovedInMine();
                            return;
                        }
                    }
                }
            }
        }
    }
}

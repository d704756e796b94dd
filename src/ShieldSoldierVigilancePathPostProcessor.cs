/*
 * Lets shield soldiers on vigilance strike, with the knife weapon system, a unit whose move ends
 * at the path target, using the soldiers the damage reduction computer reports for that node. Each
 * soldier strikes at most once per _flow.Turns value. A table records the turn of each soldier's
 * last strike and is cleared whenever a different graph is seen. PoolAttacks builds the same
 * attacks for preview and records no activations.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "ShieldSoldierVigilancePathPostProcessor", menuName = "ValleLia/TacticMap/PathPostProcess/ShieldSoldierVigilancePathPostProcessor")]
    internal class ShieldSoldierVigilancePathPostProcessor : PathPostProcessor
    {
        [SerializeField] private DamageReductionComputer _damageReductionComputer;
        [SerializeField] private AttackFactory _factory;
        [SerializeField] private AttackManager _manager;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private WeaponSystem _knife;

        [Header("Protection")]
        [SerializeField] private Status _status;
        [SerializeField] private AttackPostProcess _attackPostProcess;

        private TacticMapGraph _latestGraph = null;
        /// <summary>
        /// Maps each soldier to the _flow.Turns value of its last strike; the table is created
        /// lazily with capacity 10.
        /// </summary>
        private Dictionary<CharacterInstance, int> _vigilanceLastTurnOfActivation;

        private Dictionary<CharacterInstance, int> VigilanceLastTurnOfActivation => _vigilanceLastTurnOfActivation ??= new(10);

        public PoolableList<AttackContext> PoolAttacks(PathContext path, out List<AttackContext> attacks)
        {
            var pAttacks = PoolableList<AttackContext>.Pool(out attacks);

            // The attacks are built inside the simulate-path scope, which is held until the method
            // returns.
            using var pScope = SimulatePathScope.Pool(path);

            using var pShield = PoolShieldSoldierVigilance(path.Graph, path.Target, path.Owner, out var vigilanceUnits);
            var graph = path.Graph;
            var target = path.Target;
            foreach (var shieldSoldier in vigilanceUnits)
            {
                // The knife is equipped only for the current loop iteration, around the creation
                // of that soldier's attack.
                using var pScopeWeapon = EquipWeaponOfSystemScope.Pool(shieldSoldier, _knife);
                var attack = _factory.CreateAttack(graph, shieldSoldier, shieldSoldier.CurrentNode, target);
                attacks.AddNotNullNoDuplicate(attack);
            }

            // The caller owns the returned pool, and nothing is written to the activation table
            // here.
            return pAttacks;
        }
        // ----------------------------------------------------------
        // --- PathPostProcessor Methods ---------------------------

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            var graph = path.Graph;
            var target = path.Target;
            PoolableList<CharacterInstance> pVigilanceUnits = PoolShieldSoldierVigilance(graph, target, path.Owner, out _);
            if (pVigilanceUnits.List.IsNullOrEmpty())
            {
                pVigilanceUnits.Free();
                postProcess = null;
                return false;
            }

            // Ownership of the pool passes to the coroutine, which disposes it when it finishes.
            postProcess = Perform(graph, path.Owner, pVigilanceUnits);
            return true;
        }

        // ----------------------------------------------------------
        // ---- Implementation --------------------------------------
        private PoolableList<CharacterInstance> PoolShieldSoldierVigilance(TacticMapGraph graph, Node node, CharacterInstance targetUnit, out List<CharacterInstance> vigilanceUnits)
        {
            // A different graph means a different map, so activations recorded on the previous one
            // are forgotten.
            if(_latestGraph != graph)
            {
                _latestGraph = graph;
                VigilanceLastTurnOfActivation.Clear();
            }

            var pVigilanceUnits = _damageReductionComputer.PoolShieldSoldiersVigilance(graph, node, targetUnit, out vigilanceUnits);

            // Iterates backwards so that RemoveAt does not shift entries that are still unchecked.
            for (var i = vigilanceUnits.Count - 1; i >= 0; --i)
            {
                var unit = vigilanceUnits[i];

                // A soldier that already struck during the current turn is dropped; a strike on
                // turn 3 blocks it until _flow.Turns becomes 4.
                if(VigilanceLastTurnOfActivation.TryGetValue(unit, out int attack) && attack == _flow.Turns)
                {
                    vigilanceUnits.RemoveAt(i);
                }
            }

            return pVigilanceUnits;
        }

        private IEnumerator Perform(TacticMapGraph graph, CharacterInstance target, PoolableList<CharacterInstance> pVigilanceUnits)
        {
            using (pVigilanceUnits)
            {
                foreach (var unit in pVigilanceUnits.List)
                {
                    // Checked again before each strike, because an earlier soldier's strike may
                    // have killed the target.
                    if(target.Alive && unit.Alive)
                    {
                        // The target node is read for each strike from the unit's current node at
                        // that moment.
                        yield return PerformAttack(graph, unit, target.CurrentNode);
                    }
                }
            }
        }

        private IEnumerator PerformAttack(TacticMapGraph graph, CharacterInstance shieldSoldier, Node target)
        {
            using (EquipWeaponOfSystemScope.Pool(shieldSoldier, _knife))
            {
                using (var interceptionAttack = _factory.CreateAttack(graph, shieldSoldier, shieldSoldier.CurrentNode, target))
                {
                    interceptionAttack.SetCost(0);

                    // The camera focuses on the soldier, facing the target, before the attack
                    // plays.
                    yield return _flow.Camera.SafeFocus(shieldSoldier.CurrentNode, shieldSoldier.CurrentNode.DirectionToNotAligned(target));
                    yield return _manager.SafeAttack(interceptionAttack);
                    yield return _attackPostProcess.SafePostProcess(interceptionAttack);
                    // The status and the activation turn are recorded only after the attack and
                    // its post-process have finished.
                    shieldSoldier.AddStatus(_status, false);

                    VigilanceLastTurnOfActivation[shieldSoldier] = _flow.Turns;
                }
            }
        }
    }
}

/*
 * Lets a player unit counter an enemy attack before it lands. For a living enemy attacker, the
 * coroutine looks for a targeted party unit at most one tile from the attack origin that holds one
 * of the configured counter statuses. It builds an attack from that unit toward the origin with
 * the counter's weapon. If the enemy is an actual target of it, the enemy's animation is frozen,
 * the counter attack and its post-processing run, and the enemy attack is marked executed. At most
 * one counter is made per enemy attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "InterceptionPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/InterceptionPostProcessor")]
    public class InterceptionPostProcessor : AttackPostProcessor
    {
        /// <summary>
        /// Pairs a status the unit must hold with the weapon its counter attack uses. List order
        /// decides which pair is tried first.
        /// </summary>
        [Serializable]
        private struct SCounter
        {
            public Status               status;
            public WeaponSheet          weapon;
        }

        [Header("Counter")]
        [SerializeField]
        private CharacterParty          _playerParty;
        [SerializeField]
        private List<SCounter>          _counters;
        [SerializeField]
        private string                  _feedback = "Counter";

        [Header("Attack")]
        [SerializeField]
        private WeaponFxTable           _weaponFxTable;
        [SerializeField]
        private AttackFactory           _factory;
        [SerializeField]
        private AttackManager           _manager;
        [SerializeField]
        private TacticMapFlowManager    _flow;
        [SerializeField]
        private SynchronizationPostProcessor    _synchronizationPostProcessor;
        [SerializeField]
        private AttackPostProcess       _attackPostProcess;

        /// <summary>
        /// A single weapon instance, created on first use and reinitialized for every counter.
        /// </summary>
        protected WeaponInstance Instance { get; set; }
        [SerializeField]
        protected WeaponInstance _weaponPrefab;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            if (!attack.Attacker.Alive || !attack.Attacker.IsEnemy())
                return false;

            postProcess = Perform(attack);

            return true;
        }

        private IEnumerator Perform(AttackContext attack)
        {
            // Iterate unit from player party
            foreach (CharacterInstance unit in _playerParty.Instances)
            {
                if (!attack.IsTarget(unit)) // Not targeted by the attack
                    continue;

                // If unit is too far
                if (attack.Origin.Distance(unit.CurrentNode) > 1)
                    continue;

                foreach (SCounter counter in _counters)
                {
                    if (!unit.HasStatus(counter.status))
                        continue;

                    using (var weaponScope = OverrideWeaponScope.Pool(unit, GetWeapon(counter), true))
                    using (var interceptionAttack = _factory.CreateAttack(attack.Graph, unit, unit.CurrentNode, attack.Origin))
                    {
                        // Continuing here disposes the weapon override and the built attack, and
                        // the next counter in the list is tried.
                        if (!interceptionAttack.TargetsContext.HasTarget(attack.Attacker, TargetsContext.ETargetFilter.ActualOnly))
                            continue;

                        yield return FreezeAttacker(attack);
                        yield return Perform(attack, interceptionAttack, counter);

                        yield break;
                    }
                }
            }
        }

        private IEnumerator FreezeAttacker(AttackContext attack)
        {
            if (_weaponFxTable.TryGetProjectileConfig(attack.Weapon.Sheet, attack.Direction, out var properties, attack.Attacker.Sheet))
            {
                var attackanim = CoroutineHelper.StartCoroutine(attack.Attacker.View.Attack(attack.Direction));

                // Lets the attack animation run for one frame fewer than the projectile's
                // configured delay before stopping it.
                yield return Tick.WaitForFrames(properties.framesBeforeFire - 1);

                attackanim.SafeStopIfRunning();

                attack.Attacker.View.Freeze();
            }

            attack.Attacker.View.Resume();
        }

        private IEnumerator Perform(AttackContext enemyAttack, AttackContext interceptionAttack, SCounter counter)
        {
            // Counters cost nothing, and the full post-process chain runs on them as on a normal
            // attack.
            interceptionAttack.SetCost(0);

            CharacterInstance playerUnit = interceptionAttack.Attacker;

            yield return _flow.FocusUnit(playerUnit);
            yield return _synchronizationPostProcessor.PlayFx(interceptionAttack);
            yield return _manager.SafeAttack(interceptionAttack);
            yield return _attackPostProcess.SafePostProcess(interceptionAttack);

            // The enemy attack is marked executed only after the counter has finished, and the
            // counter status is then added to the unit.
            enemyAttack.SetExecuted();
            playerUnit.AddStatus(counter.status);
        }

        private WeaponInstance GetWeapon(SCounter counter)
        {
            if(Instance.IsNull())
            {
                Instance = GameObject.Instantiate(_weaponPrefab);
            }

            Instance.Init(counter.weapon);
            return Instance;
        }
    }
}

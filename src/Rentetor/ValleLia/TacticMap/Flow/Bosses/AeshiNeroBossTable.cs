using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rentetor.ValleLia.TacticMap.Flow.Bosses
{
    /// <summary>
    /// Aeshi Nero's turn. At the start of each enemy turn the boss either fires the death ray it charged on its
    /// previous turn, or picks a weapon by its weights: its bite, its missiles, or, with the weight the two leave (up
    /// to 1), its laser, which it charges for the turn, facing its target and announcing the ray's path; the ray fires
    /// the next turn along the boss's facing, split by the death ray splitters (DeathRayAoeSplitterComputer). The bite
    /// and the missiles hit the nearest player unit they reach, through the attack manager as the AI's attacks do.
    /// The weights, the pick and the charge are the boss's saved data (AeshiNeroData).
    /// </summary>
    [CreateAssetMenu(fileName = "AeshiNeroBossTable", menuName = "ValleLia/TacticMap/Bosses/AeshiNeroBossTable")]
    public class AeshiNeroBossTable : AbstractBossTable
    {
        public const int NoWeapon = -1;
        public const int Bite = 0;
        public const int Missiles = 1;
        public const int DeathRay = 2;

        [SerializeField] private CharacterParty _playerParty;

        [Header("Weapons")]
        [Tooltip("The boss's module that carries its bite, its missiles and its death ray.")]
        [SerializeField] private BossModuleSheet _bossModule;
        [SerializeField] private WeaponSheet _bite;
        [SerializeField] private WeaponSheet _missiles;
        [Tooltip("The death ray's weapon, the one DeathRayAoeSplitterComputer splits.")]
        [SerializeField] private WeaponSheet _deathRayWeapon;
        [Tooltip("Weights the boss starts with; the laser's is what the bite and the missiles leave up to 1.")]
        [SerializeField, Min(0)] private float _biteWeight = 0.4f;
        [SerializeField, Min(0)] private float _missilesWeight = 0.4f;

        [Header("Attack")]
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackPostProcess _attackPreProcess;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private DelayedHitsListValue _delayedHits;

        [NonSerialized] private AeshiNeroData _data;
        [NonSerialized] private BossInstance _boss;

        /// <summary>
        /// The boss starts with the table's weights, no weapon picked and its laser cold.
        /// </summary>
        public override IEnumerator Init(AiController aiController, TacticMapGraph tacticMap, TacticMapRoom room, BossInstance boss)
        {
            _boss = boss;
            _data = new AeshiNeroData
            {
                chosenWeapon = NoWeapon,
                biteWeight = _biteWeight,
                missilesWeight = _missilesWeight,
                chargingLaser = false,
            };
            return null;
        }

        public override IEnumerator Restore(AiController aiController, TacticMapGraph tacticMap, BossInstance boss, BossData data)
        {
            _boss = boss;
            _data = data.aeshiNero;
            // The charged ray's path is announced again: the restored hits do not hold it.
            if (_data.chargingLaser)
            {
                _delayedHits.ClearHits(boss.DummyCharacter, _deathRayWeapon);
                yield return AnnounceDeathRay(aiController, tacticMap, boss);
            }
        }

        public override BossData Save(TacticMapGraph tacticMap, BossInstance boss)
        {
            var data = new BossData(boss);
            data.aeshiNero = _data;
            return data;
        }

        /// <summary>
        /// The boss's own unit is the dummy that fires its weapons.
        /// </summary>
        public override bool IsBoss(CharacterInstance unit)
        {
            return unit != null && _boss != null && unit == _boss.DummyCharacter;
        }

        public override IEnumerator TurnStart(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
        {
            yield return aiController.FocusBoss(boss);

            // A charged laser fires now, whatever the weights say.
            if (_data.chargingLaser)
            {
                _data.chargingLaser = false;
                _data.chosenWeapon = DeathRay;
                yield return FireDeathRay(tacticMap, boss);
                yield break;
            }

            _data.chosenWeapon = PickWeapon(Random.value);
            Debug.Log($"{boss.name} picks {WeaponName(_data.chosenWeapon)}", boss);
            switch (_data.chosenWeapon)
            {
                case Bite:
                    yield return AttackNearest(tacticMap, boss, _bite);
                    break;
                case Missiles:
                    yield return AttackNearest(tacticMap, boss, _missiles);
                    break;
                default:
                    yield return ChargeLaser(aiController, tacticMap, boss);
                    break;
            }
        }

        /// <summary>
        /// The weapon a roll in [0, 1) picks: the bite below its weight, the missiles in the next span of their
        /// weight, the laser in what is left. Weights of 0.4 and 0.4 give the bite for 0.3, the missiles for 0.7 and
        /// the laser for 0.9.
        /// </summary>
        internal int PickWeapon(float roll)
        {
            if (roll < _data.biteWeight)
            {
                return Bite;
            }

            return roll < _data.biteWeight + _data.missilesWeight ? Missiles : DeathRay;
        }

        #region Attacks

        /// <summary>
        /// Hits the nearest living player unit the weapon reaches from any node of the boss's body; nothing happens
        /// when none is in reach.
        /// </summary>
        private IEnumerator AttackNearest(TacticMapGraph tacticMap, BossInstance boss, WeaponSheet weapon)
        {
            DummyCharacterInstance dummy = boss.Equip(_bossModule, weapon);
            AttackContext attack = null;
            using (PoolableList<CharacterInstance>.Pool(out var targets))
            using (boss.PoolNodes(tacticMap, out var origins))
            {
                FillTargetsByDistance(boss, targets);
                foreach (CharacterInstance target in targets)
                {
                    foreach (Node origin in origins)
                    {
                        attack = _attackFactory.CreateAttack(tacticMap, dummy, origin, target.CurrentNode);
                        if (attack != null && attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) > 0)
                        {
                            break;
                        }

                        StaticPooler.Free(attack);
                        attack = null;
                    }

                    if (attack != null)
                    {
                        break;
                    }
                }
            }

            if (attack == null)
            {
                Debug.Log($"{boss.name}: no player unit in reach of its {weapon.name}", boss);
                boss.ClearWeapon();
                yield break;
            }

            yield return PerformAttack(boss, attack);
            StaticPooler.Free(attack);
            boss.ClearWeapon();
        }

        /// <summary>
        /// The laser charges: the boss turns to the nearest living player unit and announces the ray's path.
        /// </summary>
        private IEnumerator ChargeLaser(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
        {
            using (PoolableList<CharacterInstance>.Pool(out var targets))
            {
                FillTargetsByDistance(boss, targets);
                if (targets.Count > 0)
                {
                    boss.SetDirection(NodeExtensions.DirectionFromNotAligned(targets[0].CurrentNode, boss.CurrentNode));
                }
            }

            _data.chargingLaser = true;
            Debug.Log($"{boss.name} charges its laser towards {boss.CurrentDirection}", boss);
            yield return AnnounceDeathRay(aiController, tacticMap, boss);
        }

        private IEnumerator AnnounceDeathRay(AiController aiController, TacticMapGraph tacticMap, BossInstance boss)
        {
            AttackContext attack = CreateDeathRay(tacticMap, boss);
            if (attack == null)
            {
                yield break;
            }

            DelayedHit hit = DelayedHit.Pool(attack);
            StaticPooler.Free(attack);
            boss.ClearWeapon();
            yield return aiController.AnnounceDelayedHit(tacticMap, hit);
        }

        /// <summary>
        /// The charged ray fires along the boss's facing; its announced path is taken down.
        /// </summary>
        private IEnumerator FireDeathRay(TacticMapGraph tacticMap, BossInstance boss)
        {
            _delayedHits.ClearHits(boss.DummyCharacter, _deathRayWeapon);
            AttackContext attack = CreateDeathRay(tacticMap, boss);
            if (attack == null)
            {
                yield break;
            }

            Debug.Log($"{boss.name} fires its death ray towards {boss.CurrentDirection}", boss);
            // A ray that strikes nobody is still fired, as a dummy attack.
            if (attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) == 0)
            {
                attack.SetIsDummy(true);
            }
            yield return PerformAttack(boss, attack);
            StaticPooler.Free(attack);
            boss.ClearWeapon();
        }

        /// <summary>
        /// The death ray from the first node past the boss's body along its facing; null when the body stands at the
        /// map's edge that way.
        /// </summary>
        private AttackContext CreateDeathRay(TacticMapGraph tacticMap, BossInstance boss)
        {
            EDirection direction = boss.CurrentDirection;
            Node origin = boss.CurrentNode;
            Node pivot = tacticMap.Neighbour(origin, direction);
            while (pivot != null && boss.ContainsNode(pivot))
            {
                origin = pivot;
                pivot = tacticMap.Neighbour(pivot, direction);
            }

            if (pivot == null)
            {
                return null;
            }

            DummyCharacterInstance dummy = boss.Equip(_bossModule, _deathRayWeapon);
            return _attackFactory.CreateAttack(tacticMap, dummy, origin, pivot);
        }

        /// <summary>
        /// Performs the attack as the AI performs its units' attacks: focus, pre-process, the attack manager's attack,
        /// post-process.
        /// </summary>
        private IEnumerator PerformAttack(BossInstance boss, AttackContext attack)
        {
            if (attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) == 0 && !attack.IsDummy)
            {
                yield break;
            }

            attack.ClearExtends();
            yield return _attackPreProcess.PostProcess(attack);
            yield return _attackManager.Attack(attack);
            yield return _attackPostProcess.PostProcess(attack);
        }

        private void FillTargetsByDistance(BossInstance boss, List<CharacterInstance> targets)
        {
            foreach (CharacterInstance unit in _playerParty.AllInstances)
            {
                if (unit.Alive && unit.CurrentNode != null)
                {
                    targets.Add(unit);
                }
            }

            Node node = boss.CurrentNode;
            targets.Sort((a, b) => a.CurrentNode.Distance(node).CompareTo(b.CurrentNode.Distance(node)));
        }

        private string WeaponName(int weapon)
        {
            return weapon switch
            {
                Bite => _bite.name,
                Missiles => _missiles.name,
                _ => _deathRayWeapon.name,
            };
        }

        #endregion
    }
}

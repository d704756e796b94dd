/*
 * Turns hits on units that carry certain statuses into counter attacks those units make back. Fill
 * walks every target hit by an attack and sorts units into three groups. Moondrop units and
 * retaliation (mimic) units must pass a dry-run check with their revenge weapon, while eclipse
 * units are matched by status alone. PostProcess plays the groups in that order as real attacks,
 * FillAttacks builds the same revenges as a chain without running them, and CanCounterAttack asks
 * only the first two checks. All of them share one lazily spawned WeaponInstance, so each group
 * re-Inits it with its own weapon sheet and clears any added modifiers afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using static Rentetor.ValleLia.Characteristics.ModifierImplementation;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;
using Sirenix.OdinInspector;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "MoondropAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/MoondropAttackPostProcessor")]
    internal class MoondropAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AttackManager _attackManager;
        [SerializeField] private AttackFactory _attackFactory;
        [SerializeField] private AttackPostProcess _attackPostProcess;

        [SerializeField] private AssetReferenceGameObject _weaponPrefabRef;
        
        [Header("Moondrop")]
        [SerializeField] private Status _moondropStatus;
        [SerializeField] private WeaponSheet _moondropWeapon;
        
        [Header("Mimic")]
        [SerializeField] private Status _retaliationStatus;
        /// <summary>
        /// When set, each mimic unit has AddStatus called with the retaliation status and false
        /// after it strikes back.
        /// </summary>
        [SerializeField] private bool _consumeRetaliation;
        [SerializeField] private WeaponSheet _retaliationWeapon;
        /// <summary>
        /// GetModifier raises this characteristic on the retaliation weapon by the damage the
        /// original attack cancelled on the unit.
        /// </summary>
        [SerializeField] private Characteristic _damage;
        [SerializeField] private FxHandle _mimicFx;
        
        [Header("Eclipse")] 
        [SerializeField] List<SEclipse> _eclipses;

        [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        /// <summary>
        /// One eclipse option: a unit with the status strikes back with the weapon, then gets
        /// surgeBonus through ApplyAdrenaline surge feedback. Only the first matching entry in
        /// _eclipses applies to a unit.
        /// </summary>
        [Serializable]
        struct SEclipse
        {
            public Status status;
            public WeaponSheet weapon;
            public int surgeBonus;
        }
        
        private WeaponInstance _instance;

        /// <summary>
        /// Spawns the weapon prefab on first use and reuses that one instance for every revenge
        /// afterwards. The Addressables instantiation is waited on synchronously, so the first
        /// access blocks until the prefab is ready. The handle is then passed to the instance
        /// through SetPrefabInstantiateOperation.
        /// </summary>
        private WeaponInstance WeaponInstance
        {
            get
            {
                if (_instance.IsNull())
                {
                    var handle = _weaponPrefabRef.InstantiateAsync();
                    handle.WaitForCompletion();
                    _instance = handle.Result.GetComponent<WeaponInstance>();
                    _instance.SetPrefabInstantiateOperation(handle);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only the moondrop and retaliation checks are used here, so a unit matched only by an
        /// eclipse status is not reported as able to counter attack. Both checks temporarily change
        /// the shared weapon and the unit's weapon.
        /// </summary>
        public bool CanCounterAttack(AttackContext attack, CharacterInstance unit)
        {
            if (CanRevengeHit(attack, _moondropStatus, _moondropWeapon, unit)
                || CanRevengeHit(attack, _retaliationStatus, _retaliationWeapon, unit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the revenge attacks without running them, chaining each one to the last attack
        /// created. The first revenge follows the original attack, the second follows the first,
        /// and so on. attacksList starts with the original, so Last() always has an element. Each
        /// new attack goes into revengeHits unless it is null or already present.
        /// </summary>
        public void FillAttacks(AttackContext attack, List<AttackContext> revengeHits)
        {
            if (attack == null || revengeHits == null)
            {
                return;
            }
            
            using var moondrops = PoolableList<CharacterInstance>.Pool(out var moondropsList);
            using var mimics = PoolableList<CharacterInstance>.Pool(out var mimicsList);
            using var eclipses = PoolableDictionary<CharacterInstance, SEclipse>.Pool(out var eclipseDict);
            using var attacks = PoolableList<AttackContext>.Pool(out var attacksList);

            attacksList.Add(attack);

            Fill(attack, moondropsList, mimicsList, eclipseDict);
            
            // One Init serves every moondrop unit because they all share the same weapon sheet.
            WeaponInstance.Init(_moondropWeapon);
            foreach (var unit in moondropsList)
            {
                // The shared weapon is put on the unit only while its revenge is created, and the
                // scope is disposed at the end of each iteration.
                using var _ = OverrideWeapon(unit);
                var revenge = CreateRevengeAttack(attack, unit, false, attacksList.Last());
                revengeHits.AddNotNullNoDuplicate(revenge);
                attacksList.AddNotNullNoDuplicate(revenge);
            }
            
            foreach (var (unit, entry) in eclipseDict)
            {
                // Each eclipse entry may name a different weapon, so the sheet is reloaded for
                // every unit.
                WeaponInstance.Init(entry.weapon);
                using var __ = OverrideWeapon(unit);
                var revenge = CreateRevengeAttack(attack, unit, false, attacksList.Last());
                revengeHits.AddNotNullNoDuplicate(revenge);
                attacksList.AddNotNullNoDuplicate(revenge);
            }
            
            WeaponInstance.Init(_retaliationWeapon);
            foreach (var unit in mimicsList)
            {
                // The modifier depends on the damage cancelled on this particular unit, so it is
                // added per unit and cleared at the end of the iteration. Without that clear,
                // bonuses would stack from one mimic to the next.
                var modifier = GetModifier(attack, unit);
                WeaponInstance.AddModifiers(modifier);
                
                using var _ = OverrideWeapon(unit);
                var revenge = CreateRevengeAttack(attack, unit, true, attacksList.Last());
                revengeHits.AddNotNullNoDuplicate(revenge);
                attacksList.AddNotNullNoDuplicate(revenge);
                
                WeaponInstance.ClearCharacteristicModifiers();
            }
        }

        /// <summary>
        /// When no unit qualifies, the pooled containers are freed at once and false is returned.
        /// Otherwise they are handed to the coroutine, which disposes them itself, so they must not
        /// be freed here.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            var moondrops = PoolableList<CharacterInstance>.Pool(out var moondropsList);
            var mimics = PoolableList<CharacterInstance>.Pool(out var mimicsList);
            var eclipses = PoolableDictionary<CharacterInstance, SEclipse>.Pool(out var eclipseDict);

            Fill(attack, moondropsList, mimicsList, eclipseDict);

            if (moondropsList.IsNullOrEmpty() && mimicsList.IsNullOrEmpty() && eclipseDict.IsNullOrEmpty())
            {
                moondrops.Free();
                mimics.Free();
                eclipses.Free();
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(attack, moondrops, mimics, eclipses);
            return true;
        }

        /// <summary>
        /// Targets are gathered recursively through the attack, and one unit can land in several
        /// groups, each group giving it a separate revenge. Eclipse entries are stored by key, so a
        /// unit seen twice keeps a single entry.
        /// </summary>
        private void Fill(AttackContext attack, List<CharacterInstance> moonDrops, List<CharacterInstance> mimics,
            Dictionary<CharacterInstance, SEclipse> eclipses)
        {
            using (attack.PoolTargetsHitRecursive(out var targets))
            {
                foreach (var target in targets)
                {
                    if (target.TryGetCharacterTarget(out var unit))
                    {
                        if (CanRevengeHit(attack, _moondropStatus, _moondropWeapon, unit))
                        {
                            moonDrops.Add(unit);
                        }
                        if (CanRevengeHit(attack, _retaliationStatus, _retaliationWeapon, unit))
                        {
                            mimics.Add(unit);
                        }
                        if (CanEclipse(unit, out var entry))
                        {
                            eclipses[unit] = entry;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Dry-runs a revenge. Without the status it returns false at once. Otherwise it loads the
        /// shared weapon with revengeWeapon, adding the cancelled-damage modifier for the
        /// retaliation status, and equips it on the unit. It then builds a throwaway attack and
        /// asks whether that attack would damage the original attacker. Afterwards it clears the
        /// modifier and calls EquipWeapon on the unit. Because it re-Inits the shared weapon,
        /// callers must Init again after using it.
        /// </summary>
        private bool CanRevengeHit(AttackContext attack, Status required, WeaponSheet revengeWeapon, CharacterInstance unit)
        {
            if (!unit.HasStatus(required))
            {
                return false;
            }

            WeaponInstance.Init(revengeWeapon);

            // The retaliation path is chosen by comparing the status passed in, so the moondrop
            // check never adds the modifier.
            bool retaliation = required == _retaliationStatus;

            if (retaliation)
            {
                var modifier = GetModifier(attack, unit);
                WeaponInstance.AddModifiers(modifier);
            }
            
            unit.SetWeapon(WeaponInstance);
            
            // The dummy is chained after the original attack only while that attack has not been
            // executed; after that it is built standalone.
            var attackAfter = attack.HasBeenExecuted ? null : attack;
            bool result;
            using (var dummyAttack = CreateRevengeAttack(attack, unit, retaliation, attackAfter))
            {
                result = dummyAttack.ReceivesDamage(attack.Attacker);
            }
            
            WeaponInstance.ClearCharacteristicModifiers();
            unit.EquipWeapon();
            
            return result;
        }
        
        /// <summary>
        /// Runs moondrop revenges first, then eclipse revenges each followed by surge feedback,
        /// then mimic revenges, all as real attacks. Moondrop and mimic units that are already dead
        /// still strike back and are recorded. Recorded units are hidden and killed only after
        /// every revenge has played. Eclipse units are never recorded as dead.
        /// </summary>
        private IEnumerator PostProcess(AttackContext attack, PoolableList<CharacterInstance> moondrops, PoolableList<CharacterInstance> mimics, PoolableDictionary<CharacterInstance, SEclipse> eclipses)
        {
            using (moondrops)
            {
                using (mimics)
                {
                    using (eclipses)
                    {
                        using var deadAvengers = PoolableList<CharacterInstance>.Pool(out var dead);
                        
                        WeaponInstance.Init(_moondropWeapon);
                        
                        foreach (var unit in moondrops.List)
                        {
                            if (!unit.Alive)
                            {
                                dead.AddNotNullNoDuplicate(unit);
                            }
                            yield return Revenge(attack, unit);
                        }
                        
                        foreach (var (unit, entry) in eclipses.Dictionary)
                        {
                            WeaponInstance.Init(entry.weapon);
                            yield return Revenge(attack, unit);
                            yield return _applyAdrenaline.AddSurgeFeedback(unit, entry.surgeBonus, entry.status);
                        }

                        WeaponInstance.Init(_retaliationWeapon);

                        foreach (var unit in mimics.List)
                        {
                            if (!unit.Alive)
                            {
                                dead.AddNotNullNoDuplicate(unit);
                            }
                            var modifier = GetModifier(attack, unit);
                            WeaponInstance.AddModifiers(modifier);
                            yield return Revenge(attack, unit, true, _mimicFx);
                            if (_consumeRetaliation)
                            {
                                unit.AddStatus(_retaliationStatus, false);
                            }
                            WeaponInstance.ClearCharacteristicModifiers();
                        }

                        foreach (var unit in dead)
                        {
                            yield return unit.HideDead();
                            yield return unit.Die();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays one revenge. A unit with no current node is simulated on its previous node, the
        /// shared weapon is equipped, and a fresh revenge attack is built without chaining. That
        /// attack is marked non-dummy so it really hits. Running the post-process pass on it lets a
        /// revenge trigger further post-processors. The three scopes are disposed when the block
        /// ends.
        /// </summary>
        private IEnumerator Revenge(AttackContext attack, CharacterInstance unit, bool isRetaliation = false, FxHandle fx = null)
        {
            using (SetNode(unit))
            using (OverrideWeapon(unit))
            using (var revenge = CreateRevengeAttack(attack, unit, isRetaliation))
            {
                if (fx != null)
                {
                    unit.FxOverlay(fx);
                }
                revenge.SetIsDummy(false);
                
                yield return _attackManager.SafeAttack(revenge);
                yield return _attackPostProcess.SafePostProcess(revenge);
            }
        }
        
        /// <summary>
        /// Returns a no-op disposable when nothing needs simulating, so the caller can always wrap
        /// it in a using.
        /// </summary>
        private IDisposable SetNode(CharacterInstance unit)
        {
            if (unit.CurrentNode == null && unit.PreviousNode != null)
            {
                return SimulateUnitNodeScope.Pool(unit, unit.PreviousNode);
            }
            return DisposableDummy.Instance;
        }
        
        private IDisposable OverrideWeapon(CharacterInstance unit)
        {
            return OverrideWeaponScope.Pool(unit, WeaponInstance);
        }
        
        /// <summary>
        /// The revenge targets the avenger's own current node. A moondrop or eclipse revenge also
        /// starts there, while a retaliation starts from the original attack's origin. When
        /// previous is set, the factory overload that chains onto it is used.
        /// </summary>
        private AttackContext CreateRevengeAttack(AttackContext attack, CharacterInstance unit, bool isRetaliation, AttackContext previous = null)
        {
            var target = unit.CurrentNode;
            var origin = isRetaliation ? attack.Origin : target;

            if (previous != null)
            {
                return _attackFactory.CreateAttack(previous, _flow.TacticMap, unit, target, origin);
            }
            return _attackFactory.CreateAttack(_flow.TacticMap, unit, target, origin);
        }

        /// <summary>
        /// Example: if the original attack had 3 damage cancelled on this unit, the retaliation
        /// weapon gets +3 on the _damage characteristic.
        /// </summary>
        private RuntimeModifier GetModifier(AttackContext attack, CharacterInstance unit)
        {
            var damageCancelled = attack.GetDamageCancelledFor(unit);
            return new RuntimeModifier(_damage, EModifierOperation.Add, damageCancelled);
        }

        /// <summary>
        /// Entries are checked in list order and the first status the unit has wins. With no match,
        /// eclipse is the default struct and the result is false.
        /// </summary>
        private bool CanEclipse(CharacterInstance unit, out SEclipse eclipse)
        {
            foreach (var entry in _eclipses)
            {
                if (unit.HasStatus(entry.status))
                {
                    eclipse = entry;
                    return true;
                }
            }

            eclipse = default;
            return false;
        }
    }
}

/*
 * Represents one part of a boss. When its sheet is destructible, the module keeps its own hit
 * points and absorbs damage until they reach zero, after which damage goes to the owning
 * BossInstance. With no sheet or a non-destructible one, every HP read and all damage go straight
 * to the owner. Init must run first: it sets Owner and Sheet, which most members read, and
 * synchronously creates one weapon object per sheet weapon. TryDestroy reports the module to its
 * owner once it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    public class BossModuleInstance : MonoBehaviour
    {
        [SerializeField] private AssetReferenceGameObject _weaponPrefabRef;
        
        /// <summary>
        /// Set only for modules with a sheet; TryDestroy renames it to mark the module as already
        /// reported.
        /// </summary>
        private CharacterAnimPlayer _animPlayer;

        private int _healthPoints;
        private int _maxHealthPoints;
        public BossInstance Owner { get; private set; }
        private List<WeaponInstance> _weapons;

        public BossModuleSheet Sheet { get; private set; }

        /// <summary>
        /// Always checks the owner's HP, even for a destructible module with its own points; for
        /// example, an owner at 10 taking 10 gives false.
        /// </summary>
        public bool IsAliveAfterDamage(int damage)
        {
            return Owner.HealthPoints - damage > 0;
        }

        public bool Alive => Owner.Alive;
        /// <summary>
        /// Only a destructible module can be destroyed, and only once its own HP is at or below
        /// zero.
        /// </summary>
        public bool Destroyed => Sheet != null && Sheet.Destructible && HealthPoints <= 0;

        public int MaxHealthPoints { get => Sheet != null && Sheet.Destructible ? _maxHealthPoints : Owner.MaxHealthPoints; private set => _maxHealthPoints = value; }

        public int HealthPoints { get => Sheet != null && Sheet.Destructible ? _healthPoints : Owner.HealthPoints; private set => _healthPoints = value; }

        private List<WeaponInstance> Weapons => _weapons ??= new List<WeaponInstance>(5);

        internal void Init(BossInstance owner, BossModuleSheet module, CharacterAnimPlayer animPlayer)
        {
            Owner = owner;
            Sheet = module;
            // A null sheet marks the main module, which gets a name but no HP, anim player or
            // weapons, so all its HP reads fall through to the owner.
            if (module == null)
            {
                gameObject.name = owner.Sheet.DisplayName + " Main Module";
                return;
            }
            
            gameObject.name = module.name;
            MaxHealthPoints = module.HP;
            HealthPoints = module.HP;
            _animPlayer = animPlayer;
            foreach (var weapon in module.Weapons)
            {
                InitWeapon(weapon);
            }
        }

        /// <summary>
        /// Matches by sheet reference and returns null when no weapon of this module uses that
        /// sheet.
        /// </summary>
        internal WeaponInstance GetWeapon(WeaponSheet sheet)
        {
            foreach (var weapon in Weapons)
            {
                if (weapon.Sheet == sheet)
                {
                    return weapon;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: a destructible module at 5 HP taking 8 drops to -3 and is clamped to 0, which
        /// makes it Destroyed; after that, damage skips this branch and reaches the owner.
        /// </summary>
        public void TakeDamage(int damage)
        {
            if (Sheet != null && Sheet.Destructible && !Destroyed)
            {
                HealthPoints -= damage;
                HealthPoints = Mathf.Max(0, HealthPoints);
                
                return;
            }

            Owner.TakeDamage(damage);
        }

        /// <summary>
        /// Checks for destruction before playing the owner's hit animation.
        /// </summary>
        public IEnumerator PlayHit()
        {
            TryDestroy();
            yield return Owner.PlayHit();
        }

        /// <summary>
        /// When the owner is dead, plays its death and stops; otherwise only checks whether this
        /// module should be reported as destroyed.
        /// </summary>
        public IEnumerator PlayDeath()
        {
            if (!Owner.Alive)
            {
                yield return Owner.PlayDeath();
                yield break;
            }

            TryDestroy();
        }

        /// <summary>
        /// Appends to the caller's list without clearing it.
        /// </summary>
        internal void FillWeapons(List<WeaponInstance> weapons)
        {
            weapons.AddRange(Weapons);
        }

        /// <summary>
        /// Blocks on WaitForCompletion, so Init returns with every weapon created and parented
        /// under this module. The handle is passed to the weapon, and the weapon's Init runs after
        /// it has been added to the list.
        /// </summary>
        private void InitWeapon(WeaponSheet weapon)
        {
            var op = Addressables.InstantiateAsync(_weaponPrefabRef.RuntimeKey, transform);
            op.WaitForCompletion();
            var instance = op.Result.GetComponent<WeaponInstance>();
            instance.SetPrefabInstantiateOperation(op);
            Weapons.Add(instance);
            
            instance.Init(weapon);
        }

        public void TryDestroy()
        {
            // The "Broken" name prefix on the anim player acts as a once-only flag, so ModuleDestroyed
            // is reported a single time per module that has one.
            if (!Destroyed || (_animPlayer != null && _animPlayer.name.StartsWith("Broken")))
            {
                return;
            }
            
            if (_animPlayer != null)
                _animPlayer.name = "Broken" + _animPlayer.name;
            Owner.ModuleDestroyed(this);
        }
    }
}

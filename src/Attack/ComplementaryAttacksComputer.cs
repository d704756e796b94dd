/*
 * Adds follow-up attacks to an attack being computed, one kind per ability: bayonet strikes from
 * the origin, a barbaric strike from the pivot after a kill, mirrored strikes in reversed or
 * rotated directions, a flick from the first node in the reversed direction, and a sticky bomb
 * pass. Each step checks its own ability before asking the shared factory for an extra attack. The
 * bayonet and flick steps borrow a cached weapon instance from GetWeapon and put it on the
 * attacker through pooled scopes that last only while the extra attack is built.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Fx;
using Rentetor.Tools.Audio;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Damage;
using UnityEngine;


namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ComplementaryAttacksComputer", menuName = "ValleLia/TacticMap/Attack/ComplementaryAttacksComputer")]
    public class ComplementaryAttacksComputer : AttackComputer
    {
        #region Serialized Fields

        [SerializeField]
        private AttackFactory _factory;

        [SerializeField]
        private UnityEngine.AddressableAssets.AssetReferenceGameObject _weaponPrefabRef;

        [SerializeField, UnityEngine.Header("Bayonets")]
        private List<SBayonet> _bayonets;

        [SerializeField]
        private FxHandle _bayonetFx;

        [SerializeField]
        private AudioEvent _bayonetSfx;

        [SerializeField, UnityEngine.Header("Barbaric")]
        private SBarbaric _barbaric;

        [SerializeField, UnityEngine.Header("Mirror")]
        private SMirror _mirror;

        [SerializeField, UnityEngine.Header("Side Mirrors")]
        private SMirror _sideMirrors;

        [SerializeField, UnityEngine.Header("Flick")]
        private SFlick _flick;

        #endregion
        #region Monobehaviour Implementation

        /// <summary>
        /// Every step runs on each call and skips itself when its ability is absent, so one attack
        /// can gain several extra attacks.
        /// </summary>
        protected override void Compute(AttackContext attack)
        {
            this.Bayonet(attack);
            this.Barbaric(attack);
            this.Mirror(attack);
            this.SideMirrors(attack);
            this.Flick(attack);
            this.StickyBomb(attack);
        }
        #endregion

        #region Implementation 

        #region Weapon Instances Logic
        /// <summary>
        /// One spawned weapon instance per weapon sheet, shared by the bayonet and flick steps; the
        /// dictionary is created on first access with room for 10 entries.
        /// </summary>
        private Dictionary<WeaponSheet, WeaponInstance> _instances;

        private Dictionary<WeaponSheet, WeaponInstance> Instances
        {
            get => _instances ??= new Dictionary<WeaponSheet, WeaponInstance>(10);
        }

        /// <summary>
        /// Reuses the stored instance, or spawns a new one when none is stored or the stored one
        /// reports IsNull. WaitForCompletion blocks so the instance can be used at once; the
        /// operation handle goes to the instance, and the new entry replaces any stale one.
        /// </summary>
        private WeaponInstance GetWeapon(WeaponSheet weapon)
        {
            if (!Instances.TryGetValue(weapon, out var instance) || instance.IsNull())
            {
                var op = UnityEngine.AddressableAssets.Addressables.InstantiateAsync(_weaponPrefabRef.RuntimeKey);
                op.WaitForCompletion();

                instance = op.Result.GetComponent<WeaponInstance>();
                instance.SetPrefabInstantiateOperation(op);

                instance.Init(weapon);
                Instances[weapon] = instance;
            }

            return instance;
        }
        #endregion

        #region Bayonets
        [System.Serializable]
        private struct SBayonet
        {
            public Ability ability;
            public WeaponSheet weapon;
        }

        /// <summary>
        /// Each listed bayonet whose ability the attack has yields its own extra attack from the
        /// origin. The using declarations sit inside the loop body, so the block scope and weapon
        /// override are disposed at the end of each iteration, after fx and sfx are set.
        /// </summary>
        private void Bayonet(AttackContext attack)
        {
            foreach (var bayonet in _bayonets)
            {
                if (!attack.HasAbility(bayonet.ability))
                    continue;

                var weapon = GetWeapon(bayonet.weapon);
                using var blockScope = UnitAbilityCache.BlockScope();
                using var weaponScope = OverrideWeaponScope.Pool(attack.Attacker, weapon, true);
                
                var extraAttack = _factory.CreateExtraAttack(attack, attack.Origin);
                extraAttack.SetIsDummy(false);

                extraAttack.AttackFx = _bayonetFx;
                extraAttack.Sfx = _bayonetSfx;
            }
        }
        #endregion

        #region Barbaric
        [System.Serializable]
        private struct SBarbaric
        {
            public Ability ability;
            public Modifiers modifiers;
            public FxHandle fx;
            public AudioEvent sfx;
        }

        private void Barbaric(AttackContext attack)
        {
            // Needs a pivot, the ability and at least one unit killed by this attack; a kill count
            // of zero ends the step.
            if (attack.Pivot == null || !attack.HasAbility(_barbaric.ability) || attack.CountUnitsKilled() <= 0)
                return;

            // The barbaric modifiers are on the attacker only while this scope lives, which covers
            // building the extra attack at the pivot.
            using var scope = AddModifiersScope.Pool(attack.Attacker, _barbaric.modifiers);
            
            var extraAttack = _factory.CreateExtraAttack(attack, attack.Pivot);
            extraAttack.AttackFx = _barbaric.fx;
            extraAttack.Sfx = _barbaric.sfx;

            // The bonus strike spends no ammunition, so each of its hits is flagged after
            // creation.
            foreach (var hit in extraAttack.Hits)
            {
                hit.ConsumeAmmo = false;
            }
        }
        #endregion

        #region Mirror
        [System.Serializable]
        private struct SMirror
        {
            public Ability ability;
        }

        private void Mirror(AttackContext attack)
        {
            if (!attack.HasAbility(_mirror.ability))
                return;

            // The mirrored pivot lies in the opposite direction at the same distance from the
            // origin as the original pivot.
            if (!TryGetMirrorPivot(attack, attack.Direction.Reverse(), out var pivot))
                return;

            _factory.CreateExtraAttack(attack, pivot);
        }
        #endregion

        #region SideMirrors
        private void SideMirrors(AttackContext attack)
        {
            if (!attack.HasAbility(_sideMirrors.ability))
                return;

            // The two rotations are tried independently, so this step gives zero, one or two extra
            // attacks. Its ability comes from _sideMirrors, not _mirror.
            if (TryGetMirrorPivot(attack, attack.Direction.RotateClockwise(), out var a))
            {
                _factory.CreateExtraAttack(attack, a);
            }

            if (TryGetMirrorPivot(attack, attack.Direction.RotateCounterClockwise(), out var b))
            {
                _factory.CreateExtraAttack(attack, b);
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Returns the first pooled range node in the given direction whose distance from the
        /// origin equals the pivot's. Example: with the pivot 3 away, the first node in that
        /// direction also 3 away is chosen; if none is exactly 3 away, or the attack lacks a pivot
        /// or origin, it fails with a null pivot.
        /// </summary>
        private bool TryGetMirrorPivot(AttackContext attack, EDirection direction, out Node pivot)
        {
            if (attack.Pivot == null || attack.Origin == null)
            {
                pivot = null;
                return false;
            }

            using (attack.RangeContext.PoolNodes(direction, out var nodes))
            {
                var distance = attack.Pivot.Distance(attack.Origin);

                foreach (var node in nodes)
                {
                    if (node.Distance(attack.Origin) == distance)
                    {
                        pivot = node;
                        return true;
                    }
                }
            }

            pivot = null;
            return false;
        }
        #endregion

        #region Flick
        [System.Serializable]
        private struct SFlick
        {
            public Ability ability;
            public WeaponSheet weapon;
            public Characteristic range;
            public AudioEvent sfx;
        }

        private void Flick(AttackContext attack)
        {
            if (!attack.HasAbility(_flick.ability))
                return;

            if (!TryGetFlickPivot(attack, out var pivot))
                return;

            RuntimeModifier modifier = new RuntimeModifier(_flick.range, ModifierImplementation.EModifierOperation.SetMax, attack.Range.y);

            var weapon = GetWeapon(_flick.weapon);
            weapon.AddModifiers(modifier);

            using (UnitAbilityCache.BlockScope())
            using (OverrideWeaponScope.Pool(attack.Attacker, weapon, true))
            {
                var extraAttack = _factory.CreateExtraAttack(attack, pivot);
                // Both arguments take the original direction, so the flick strikes the way the
                // attack faces although its pivot was found in the reversed direction.
                extraAttack.SetDirection(attack.Direction, attack.Direction);
                extraAttack.Sfx = _flick.sfx;
            }

            // The same modifier is passed again with false; the weapon instance stays cached in
            // Instances for later attacks, so this pairs with the earlier call.
            weapon.AddModifiers(modifier, false);
        }

        /// <summary>
        /// Uses the first node pooled for the reversed direction; when SafeGet yields null the
        /// method returns false and Flick does nothing.
        /// </summary>
        private bool TryGetFlickPivot(AttackContext attack, out Node pivot)
        {
            using (attack.RangeContext.PoolNodes(attack.Direction.Reverse(), out var nodes))
            {
                pivot = nodes.SafeGet(0);
                return (pivot != null);
            }
        }
        #endregion      

        #region Sticky Bomb
        [Header("Sticky Bomb")]
        [SerializeField]
        private StickyBombFlowPostProcessor _stickyBomb;

        /// <summary>
        /// Runs the sticky bomb post-processor with the shared factory while the ability cache is
        /// blocked, as the bayonet and flick steps do.
        /// </summary>
        private void StickyBomb(AttackContext attack)
        {
            using (UnitAbilityCache.BlockScope())
            {
                _stickyBomb.TryComputeComplementaryAttack(attack, _factory);
            }
        }
        #endregion
        #endregion
    }
}

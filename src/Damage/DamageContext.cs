/*
 * Carries the per-target damage state of one attack: the target, accumulated damage, four layered
 * reductions, modifiers, kill flags and an optional chained hit coroutine. Instances come from a
 * static pool through Pool and go back through Dispose. Damage computers add modifiers and
 * feedback to a context. SetDamage or AddDamage then record damage and preview the outcome on the
 * target, and ApplyDamage commits it through Target.TakeDamage and sets the final kill flags.
 * Healing reuses DamageDone as a negative amount through SetHeal and ApplyHeal.
 */
using System;
using System.Collections;
using UnityEngine;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap.Damage {
    public class DamageContext : IPoolable, IDisposable {
        public AttackContext AttackContext { get; private set; }

        public Target CurrentTarget { get; private set; }
        public IEnumerator HitRoutine { get; private set; }
        public bool IsDamageOverride { get; private set; }
        public int BaseDamageOverride { get; private set; }
        public bool IsDamageDone { get; private set; }
        public int DamageDone { get; private set; }
        public int DamageReduction => GetDamageReduction(EDamageReductionType.All);
        public int DamageReductionCover { get; private set; }
        public int DamageReductionSurge { get; private set; }
        public int DamageReductionAdrenaline { get; private set; }
        public int DamageReductionCharacteristic { get; private set; }
        public bool IsTargetKilled { get; private set; }
        public bool IsDestructibleKilled { get; private set; }
        public int AppliedDamage { get; private set; }
        public Modifiers Modifiers { get; private set; }
        /// <summary>
        /// Sets the order in which reduction layers absorb damage: surge first, then adrenaline,
        /// then cover characteristic, and cover last.
        /// </summary>
        public static readonly EDamageReductionType[] DamageReductionTypes = new EDamageReductionType[] { EDamageReductionType.Surge, EDamageReductionType.Adrenaline, EDamageReductionType.CoverCharacteristic, EDamageReductionType.Cover };

        public CharacterInstance Attacker => AttackContext.Attacker;
        public EDirection AttackDirection => AttackContext.Direction;
        public EDirection TargetHitDirection => AttackContext.TargetHitDirection;
        /// <summary>
        /// Only this shortcut is null-conditional; the others above assume AttackContext is set.
        /// </summary>
        public TacticMapGraph TacticMap => AttackContext?.Graph;

        public DamageContext() {
            Modifiers = new Modifiers();
        }

        /// <summary>
        /// DamageDone, the four reductions and AppliedDamage are not assigned here; they keep
        /// whatever ResetElement left.
        /// </summary>
        public static DamageContext Pool(Target currentTarget, AttackContext attackContext) {
            DamageContext pooled = StaticPooler<DamageContext>.Get();
            pooled.AttackContext = attackContext;
            pooled.CurrentTarget = currentTarget;
            pooled.Modifiers = new Modifiers();
            pooled.IsDamageDone = false;
            pooled.IsTargetKilled = false;
            pooled.IsDestructibleKilled = false;
            pooled.HitRoutine = null;
            pooled.IsDamageOverride = false;
            pooled.BaseDamageOverride = 0;
            return pooled;
        }

        /// <summary>
        /// Copies the attack, target, override, damage and kill state, but not the reductions or
        /// AppliedDamage; the hit routine starts empty.
        /// </summary>
        public static DamageContext Pool(DamageContext from) {
            DamageContext pooled = StaticPooler<DamageContext>.Get();
            pooled.AttackContext = from.AttackContext;
            pooled.CurrentTarget = from.CurrentTarget;
            pooled.HitRoutine = null;
            pooled.IsDamageOverride = from.IsDamageOverride;
            pooled.BaseDamageOverride = from.BaseDamageOverride;
            pooled.IsDamageDone = from.IsDamageDone;
            pooled.DamageDone = from.DamageDone;
            pooled.IsTargetKilled = from.IsTargetKilled;
            pooled.IsDestructibleKilled = from.IsDestructibleKilled;
            pooled.Modifiers = from.Modifiers;
            return pooled;
        }

        public void SetAttack(AttackContext attack) => AttackContext = attack;

        /// <summary> Returns the modified damage characteristic (ignoring current damage), with the modifiers in this context. </summary>
        public int ComputeModifiedDamage(Characteristic damage) {
            // With an override, the modifiers apply to BaseDamageOverride instead of to the
            // attacker's weapon value.
            if (IsDamageOverride) {
                return Modifiers.GetModifiedValue(damage, BaseDamageOverride);
            } else {
                return Attacker.GetWeaponCharacteristicValue(damage, Modifiers);
            }
        }

        /// <summary>
        /// The first routine is stored as is; later ones are chained after it with Append, so hits
        /// play in the order they were added.
        /// </summary>
        public void AppendHit(IEnumerator append) {
            if (HitRoutine == null) {
                HitRoutine = append;
            } else {
                HitRoutine = HitRoutine.Append(append);
            }
        }

        public bool HasAbility(Ability ability) => AttackContext.HasAbility(ability);

        /// <summary> Sets DamageDone and computes the damage on the current target. </summary>
        public void SetDamage(int damage) {
            // Replaces any earlier DamageDone, then previews the full amount against the target.
            Target currentTarget = CurrentTarget;
            DamageDone = damage;
            ComputeDamage(damage, currentTarget);
        }

        /// <summary>
        /// Each layer in DamageReductionTypes is clamped to the damage still left after the earlier
        /// layers, and asking for one layer returns its clamped value. Example: DamageDone 5, Surge
        /// 2, Adrenaline 0, CoverCharacteristic 1 and Cover 4 leave 5-2-0-1 = 2 before Cover, so
        /// Cover gives Clamp(4, 0, 2) = 2. For a combined type, the flagged layers are summed, and
        /// every earlier layer shrinks the remaining damage, flagged or not.
        /// </summary>
        public int GetDamageReduction(EDamageReductionType type) {
            int damageStep = DamageDone;
            int reduction = 0;
            foreach (var flag in DamageReductionTypes) {
                int value = Mathf.Clamp(GetReductionValue(flag), 0, damageStep);
                if (flag == type) { return value; }
                damageStep -= value;
                reduction += type.HasFlagToInt(flag) * value;
                if (damageStep < 0) { return reduction; }
            }
            return reduction;
        }
        /// <summary>
        /// Same walk without clamping or tracking remaining damage, so it returns the raw stored
        /// values.
        /// </summary>
        public int GetDamageReductionUnclamped(EDamageReductionType type) {
            int reduction = 0;
            foreach (var flag in DamageReductionTypes) {
                int value = GetReductionValue(flag);
                if (flag == type) { return value; }
                reduction += type.HasFlagToInt(flag) * value;
            }
            return reduction;
        }

        /// <summary>
        /// A combined type writes the same value into every layer it flags.
        /// </summary>
        public void SetDamageReduction(EDamageReductionType type, int reduction) {
            if (type.HasFlag(EDamageReductionType.Cover)) {
                DamageReductionCover = reduction;
            }
            if (type.HasFlag(EDamageReductionType.Surge)) {
                DamageReductionSurge = reduction;
            }
            if (type.HasFlag(EDamageReductionType.Adrenaline)) {
                DamageReductionAdrenaline = reduction;
            }
            if (type.HasFlag(EDamageReductionType.CoverCharacteristic)) {
                DamageReductionCharacteristic = reduction;
            }
        }

        /// <summary>
        /// Caps the reduction at DamageDone, so a reduction never cancels more damage than was
        /// done.
        /// </summary>
        public int GetCancelledDamage(EDamageReductionType type) => Math.Min(GetDamageReduction(type), DamageDone);

        /// <summary> Adds damage, applied with cover reduction at the end.  </summary>
        public void AddDamage(int damage) {
            // DamageDone accumulates, but only the added amount goes to the preview; IsDamageDone
            // is cleared so the new damage counts as not yet applied.
            DamageDone += damage;
            IsDamageDone = false;
            ComputeDamage(damage, CurrentTarget);
        }

        /// <summary> Applies damage and destruction to characters. </summary>
        public void ApplyDamage() {
            Target target = CurrentTarget;

            // An override applies its base value with no reduction at all.
            int damageToApply = IsDamageOverride ? BaseDamageOverride : DamageDone;
            int damageReductionToApply = IsDamageOverride ? 0 : DamageReduction;

            int appliedDamage = target.TakeDamage(AttackContext, damageToApply, damageReductionToApply);
            AppliedDamage = appliedDamage;
            // The kill flags now come from the target's state after TakeDamage, replacing the
            // preview values.
            SetDamageDone(!target.IsAlive(), target.Destructible != null ? !target.Destructible.Alive : false);

            target.CallUpdateCallback();
        }

        public void SetHeal(int healAmount) {
            Target target = CurrentTarget;

            // Healing is stored as negative damage: a heal of 3 sets DamageDone to -3, and
            // ApplyHeal passes 3 back to Target.Heal.
            DamageDone = -healAmount;
            target.ComputeHeal(healAmount);
        }

        /// <summary> Applies heal to targets. </summary>
        public void ApplyHeal(HealManager healManager) {
            Target target = CurrentTarget;

            target.Heal(healManager, -DamageDone);
            SetDamageDone(!target.IsAlive(), target.Destructible != null ? !target.Destructible.Alive : false);
        }

        /// <summary>
        /// Unlike Pool(from), this also copies the reductions, and it adds the source modifiers
        /// onto this context's own instead of replacing them; AttackContext, HitRoutine and
        /// AppliedDamage keep their current values.
        /// </summary>
        public void Copy(DamageContext source) {
            CurrentTarget = source.CurrentTarget;
            IsDamageOverride = source.IsDamageOverride;
            BaseDamageOverride = source.BaseDamageOverride;
            IsDamageDone = source.IsDamageDone;
            DamageDone = source.DamageDone;
            DamageReductionCover = source.DamageReductionCover;
            DamageReductionSurge = source.DamageReductionSurge;
            DamageReductionAdrenaline = source.DamageReductionAdrenaline;
            DamageReductionCharacteristic = source.DamageReductionCharacteristic;

            IsTargetKilled = source.IsTargetKilled;
            IsDestructibleKilled = source.IsDestructibleKilled;
            Modifiers.Add(source.Modifiers);
        }
        public override string ToString() => $"Damage={DamageDone} Killed={IsTargetKilled}";

        /// <summary>
        /// Maps a single layer to its field; any other value, including a combined one, yields 0,
        /// which is why the loops above query one layer at a time.
        /// </summary>
        private int GetReductionValue(EDamageReductionType type) {
            switch (type) {
                case EDamageReductionType.Cover: return DamageReductionCover;
                case EDamageReductionType.Surge: return DamageReductionSurge;
                case EDamageReductionType.Adrenaline: return DamageReductionAdrenaline;
                case EDamageReductionType.CoverCharacteristic: return DamageReductionCharacteristic;
                default: return 0;
            }
        }

        private void SetDamageDone(bool isTargetKilled, bool isDestructibleKilled) {
            IsDamageDone = true;
            IsTargetKilled = isTargetKilled;
            IsDestructibleKilled = isDestructibleKilled;
        }

        private void ComputeDamage(int damage, Target currentTarget) {
            // The destructible check runs before and after currentTarget.ComputeDamage, so
            // IsDestructibleKilled is true only when the destructible survived its
            // DestructibleDamage before this call and no longer does after. With no destructible,
            // the first test is false and short-circuits the second.
            bool isDestructibleDead = currentTarget.Destructible != null ? currentTarget.Destructible.IsAliveAfterDamage(currentTarget.DestructibleDamage) : false;
            // The reduction passed is the clamped total for the current DamageDone.
            currentTarget.ComputeDamage(damage, DamageReduction);
            IsTargetKilled = !currentTarget.IsAliveAfterDamage(currentTarget.Damage);
            IsDestructibleKilled = isDestructibleDead && !currentTarget.Destructible.IsAliveAfterDamage(currentTarget.DestructibleDamage);
        }

        /// <summary>
        /// Apart from Pool and Copy, this is the only place in this class that sets the override
        /// pair.
        /// </summary>
        [Obsolete]
        internal void SetOverrideDamage(int overrideDamage, bool toogle) {
            BaseDamageOverride = overrideDamage;
            IsDamageOverride = toogle;
        }

        public void Prepare() {
            return;
        }

        /// <summary>
        /// Called on release to the pool. Modifiers is replaced, not reset in place.
        /// </summary>
        public void ResetElement() {
            AttackContext = null;
            CurrentTarget = null;
            HitRoutine = null;
            IsDamageOverride = false;
            BaseDamageOverride = 0;

            IsDamageDone = false;
            DamageDone = 0;

            DamageReductionCover = 0;
            DamageReductionSurge = 0;
            DamageReductionAdrenaline = 0;
            DamageReductionCharacteristic = 0;

            IsTargetKilled = false;
            IsDestructibleKilled = false;

            AppliedDamage = 0;

            Modifiers = new Modifiers();
        }

        /// <summary>
        /// Returns the instance to the static pool; it must not be used afterwards, because a later
        /// Pool call can hand it out again.
        /// </summary>
        public void Dispose() => StaticPooler.Free(this);
    }
}

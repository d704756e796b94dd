/*
 * Tracks heals and vehicle repairs that are prepared but not yet applied, so other code can
 * preview them per character or vehicle and then apply or drop each one. Prepare adds a context
 * and triggers the target's update callback. Apply removes it and changes hit points, while Clean
 * removes it and triggers the callback again. The preview queries also count unapplied negative
 * damage from the current attack. A separate list records characters actually healed while below
 * maximum; the narration calls read it and empty it.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Heal
{
    [CreateAssetMenu(fileName ="HealManager", menuName = "ValleLia/TacticMap/Heal/HealManager")]
    public class HealManager : RentetorScriptableObject
    {
        [SerializeField] private Characteristic _health;
        [SerializeField] private AttackContextReference _currentAttack;

        [Header("Feedbacks")]
        [SerializeField] private string _healFormat = "+[HP]";
        
        /// <summary>
        /// Created lazily on first access through the properties below, so a fresh asset starts
        /// with empty lists.
        /// </summary>
        private List<HealContext> _heals;
        private List<RepairContext> _repairs;

        private List<HealContext> Heals => _heals ??= new();
        private List<RepairContext> Repairs => _repairs ??= new();

        /// <summary>
        /// Only Heal adds to this list. ClearAll leaves it alone; CleanNarReactHealed empties it.
        /// </summary>
        private List<CharacterInstance> _narReactHealedCharacters;
        private List<CharacterInstance> NarReactHealedCharacters => _narReactHealedCharacters ??= new();

        public void PrepareHeal(HealContext heal)
        {
            Heals.Add(heal);
            heal.Target?.CallUpdateCallback();
        }
        public void ApplyHeal(HealContext heal)
        {
            // List.Remove drops only the first matching reference, so a context added twice stays
            // listed once after this call.
            Heals.Remove(heal);
            Heal(heal.Target, heal.HealAmount);
        }
        
        public void CleanHeal(HealContext heal)
        {
            Heals.Remove(heal);
            heal.Target?.CallUpdateCallback();
        }
        
        /// <summary>
        /// Sums every pending heal aimed at instance, then adds unapplied healing from the current
        /// attack. Example: pending heals of 3 and 2, plus a hit with DamageDone -4 not yet
        /// applied, give 3 + 2 + 4 = 9 and a result of true.
        /// </summary>
        public bool TryGetHeal(CharacterInstance instance, out int healAmount)
        {
            healAmount = 0;
            foreach (var heal in Heals)
            {
                if (heal.Target == instance)
                    healAmount += heal.HealAmount;
            }

            AttackContext attackContext = _currentAttack.SafeGetObject();
            if(attackContext != null)
            {
                int hitCount = attackContext.Hits.Count;
                for(int i = 0; i < hitCount; i++)
                {
                    HitContext hit = attackContext.Hits[i];
                    if(hit.Targets.TryGetTarget(instance, out Target target) && hit.Damages.TryGetValue(target, out var damageContext))
                    {
                        // Negative damage counts as healing, so subtracting it adds its size.
                        // Damage already applied is skipped so it is not counted twice.
                        if(damageContext.DamageDone < 0 && !damageContext.IsDamageDone)
                        {
                            healAmount -= damageContext.DamageDone;
                        }
                    }
                }
            }

            // With no matching entries, healAmount stays 0 and the result is false.
            return healAmount > 0;
        }

        public void FillHealedCharacters(List<CharacterInstance> healedList)
        {
            foreach (var heal in Heals)
            {
                healedList.AddNotNullNoDuplicate(heal.Target);
            }
        }

        public void NarReactFillHealedCharacters(List<CharacterInstance> healedList)
        {
            healedList.AddRangeNotNullNoDuplicate(NarReactHealedCharacters);
        }

        public void CleanNarReactHealed()
        {
            NarReactHealedCharacters.Clear();
        }

        /// <summary>
        /// The character is recorded for narration only if it was below maximum before the heal, so
        /// healing a character at full health is not reported. The maximum is passed along to
        /// instance.Heal.
        /// </summary>
        public void Heal(CharacterInstance instance, int healAmount)
        {
            if(instance.IsNull())
                return;
            var maxHP = instance.GetCharacterValue(_health);
            if(instance.HP < maxHP)
            {
                NarReactHealedCharacters.AddNotNullNoDuplicate(instance);
            }
            instance.Heal(healAmount, maxHP);
        }

        public void Heal(BossInstance instance, int healAmount)
        {
            if(instance.IsNull())
                return;
            instance.Heal(healAmount);
        }

        /// <summary>
        /// Applies the heal and then shows the formatted amount as ability feedback. With
        /// healAmount 0 or less, the routine ends at once with no heal and no feedback.
        /// </summary>
        public IEnumerator HealFeedback(CharacterInstance unit, int healAmount, Ability ability)
        {
            if(healAmount > 0)
            {
                Heal(unit, healAmount);
            }
            else yield break;
            // With the default format and an amount of 5, this yields "+5", with the number
            // formatted by ToCulture.
            var totalFormat = _healFormat.Replace("[HP]", healAmount.ToCulture());
            yield return CharacterFeedback.FeedbackAbility(totalFormat, unit, ability);   
        }

        /// <summary>
        /// Uses exact equality with the characteristic's value; a null unit returns false.
        /// </summary>
        public bool IsFullLife(CharacterInstance unit)
        {
            if(unit.IsNull())
                return false;
            var maxHp = unit.GetCharacterValue(_health);
            return unit.HP == maxHp;
        }
        
        /// <summary>
        /// Has no null check, unlike IsFullLife.
        /// </summary>
        public int MaxHP(CharacterInstance unit)
        {
            return unit.GetCharacterValue(_health);
        }

        public void PrepareRepair(RepairContext repair)
        {
            Repairs.Add(repair);
            repair.Target?.CallUpdateCallback();
        }
        
        public void ApplyRepair(RepairContext repair)
        {
            Repairs.Remove(repair);
            Repair(repair.Target, repair.RepairAmount);
        }
        
        public void CleanRepair(RepairContext repair)
        {
            Repairs.Remove(repair);
            repair.Target?.CallUpdateCallback();
        }
        
        /// <summary>
        /// Uses the same summing as TryGetHeal, over pending repairs plus the current attack's
        /// unapplied negative damage on the vehicle.
        /// </summary>
        public bool TryGetRepair(VehicleInstance instance, out int repairAmount)
        {
            repairAmount = 0;
            foreach (var repair in Repairs)
            {
                if (repair.Target == instance)
                    repairAmount += repair.RepairAmount;
            }
            
            AttackContext attackContext = _currentAttack.SafeGetObject();
            if(attackContext != null)
            {
                int hitCount = attackContext.Hits.Count;
                for(int i = 0; i < hitCount; i++)
                {
                    HitContext hit = attackContext.Hits[i];
                    if(hit.Targets.TryGetTarget(instance, out Target target) && hit.Damages.TryGetValue(target, out var damageContext))
                    {
                        if(damageContext.DamageDone < 0 && !damageContext.IsDamageDone)
                        {
                            repairAmount -= damageContext.DamageDone;
                        }
                    }
                }
            }
            return repairAmount > 0;
        }

        public void FillRepairedVehicle(List<VehicleInstance> repairedList)
        {
            foreach (var repair in Repairs)
            {
                repairedList.AddNotNullNoDuplicate(repair.Target);
            }
        }

        public void Repair(VehicleInstance target, int repairAmount)
        {
            if(target == null)
                return;
            target.Repair(repairAmount);
        }
        
        /// <summary>
        /// Returns true if any pending heal targets instance. Attack damage is not considered here,
        /// unlike in TryGetHeal.
        /// </summary>
        public bool IsTarget(CharacterInstance instance)
        {
            foreach (var heal in Heals)
            {
                if (heal.Target == instance)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Drops pending heals and repairs without calling update callbacks or applying anything.
        /// </summary>
        public void ClearAll()
        {
            Heals.Clear();
            Repairs.Clear();
        }
    }
}

/*
 * Applies and previews adrenaline, surge and power changes on tactic-map characters, clamping
 * values to characteristic maxima and running ability-triggered side bonuses. Adrenaline is
 * clamped to 0..max before reaching the instance. Surge added through AddSurge(unit, surge) is
 * also summed per unit in a dodge-gain cache until ClearDodgeGainCache is called. Power is stored
 * in UnitsTrackedData, not on the instance. Methods returning IEnumerator are iterators, so their
 * change happens only when a caller advances them, after which they yield a feedback routine with
 * a formatted string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "ApplyAdrenaline", menuName = "ValleLia/TacticMap/Adrenaline/ApplyAdrenaline")]
    public class ApplyAdrenaline : RentetorScriptableObject
    {
        [Header("Requirements")]
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField] private ApplyBonusAction _bonusAction;


        [Header("Characteristics")]
        [SerializeField] private Characteristic _startingAdrenaline;
        [SerializeField] private Characteristic _maxAdrenaline;
        [SerializeField] private Characteristic _startingSurge;
        [SerializeField] private Characteristic _maxPower;

        [Header("Surge Bonuses")]
        [SerializeField] private Ability _maxSpeed;
        [SerializeField] private Status _keepSurge;


        [Header("PWR bonuses")]
        [SerializeField] private Ability _rampage;
        [SerializeField] private SBarricade _barricade;
        [SerializeField] private SPowerMastery _powerMastery;
        [SerializeField] private SStartDash _startDash;

        [Serializable]
        private struct SBarricade
        {
            public Ability ability;
            public int surgeBonus;
        }

        [Serializable]
        private struct SPowerMastery
        {
            public Ability ability;
            public int surgeBonus;
        }

        [Serializable]
        private struct SStartDash
        {
            public Ability ability;
            public int surgeBonus;
        }

        [Header("Feedbacks")]
        [SerializeField] private string _adrenalineFormat = "+[ADR]";
        [SerializeField] private string _surgeFormat = "+[SURGE]";
        [SerializeField] private string _negativeSurgeFormat = "+[SURGE]";
        [SerializeField] private string _powerFormat = "+[PWR]";


        /// <summary>
        /// Pending preview deltas per unit. An entry whose net reaches zero is removed instead of
        /// being stored.
        /// </summary>
        private Dictionary<CharacterInstance, int> _adrenalineGainPreviews;
        /// <summary>
        /// Net surge added through AddSurge(unit, surge) per unit since the last
        /// ClearDodgeGainCache. ClearSurge and AddSurge(PathContext) call the instance directly and
        /// are not recorded here.
        /// </summary>
        private Dictionary<CharacterInstance, int> _dodgeGain;
        
        /// <summary>
        /// Both dictionaries are created lazily on first access, with initial capacities 10 and 5.
        /// </summary>
        private Dictionary<CharacterInstance, int> AdrenalineGainPreviews => _adrenalineGainPreviews ??= new (10);
        private Dictionary<CharacterInstance, int> DodgeGain => _dodgeGain ??= new (5);
        
        /// <summary>
        /// Applies the unit's starting adrenaline, clamped, and its starting surge. The surge also
        /// goes into the dodge-gain cache.
        /// </summary>
        public void Init(CharacterInstance instance)
        {
            int startAdr = instance.GetCharacterValue(_startingAdrenaline);
            AddAdrenaline(instance, startAdr);
            int startSurge = instance.GetCharacterValue(_startingSurge);
            AddSurge(instance, startSurge);
        }
        
        public void AddAdrenaline(CharacterInstance instance, int adrenaline)
        {
            int maxAdrenaline = instance.GetCharacterValue(_maxAdrenaline);

            // Trims the delta so the result lands in 0..max. With 8 of max 10, adding 5 becomes 2.
            // With 3, adding -5 becomes -3.
            if (instance.Adrenaline + adrenaline > maxAdrenaline)
                adrenaline = maxAdrenaline - instance.Adrenaline;
            else if (instance.Adrenaline + adrenaline < 0)
                adrenaline = -instance.Adrenaline;

            // A delta clamped to zero makes no call on the instance.
            if (adrenaline != 0)
                instance.AddAdrenaline(adrenaline);
        }
        
        /// <summary>
        /// Applies each per-unit total from the context, each one clamped on its own.
        /// </summary>
        public void AddAdrenaline(AdrenalineContext context)
        {
            foreach (var kvp in context.GetValues())
                AddAdrenaline(kvp.Key, kvp.Value);
        }

        public IEnumerator AddAdrenalineFeedback(CharacterInstance unit, int adrenaline, Ability ability)
        {
            AddAdrenaline(unit, adrenaline);
            // The feedback shows the requested amount, not the clamped amount actually added.
            string feedback = _adrenalineFormat.Replace("[ADR]", adrenaline.ToCulture());
            yield return CharacterFeedback.FeedbackAbility(feedback, unit, ability);
        }
        
        /// <summary>
        /// With `toggle` true the amount is added to the unit's preview, with false it is
        /// subtracted. Toggling on and then off therefore cancels out and removes the entry. A zero
        /// amount or a null target is ignored.
        /// </summary>
        public void PreviewAdrenaline(CharacterInstance target, int amount, bool toggle)
        {
            if (amount == 0 || target.IsNull())
                return;

            int toAdd = toggle ? amount : -amount;
            if (AdrenalineGainPreviews.TryGetValue(target, out var current))
                toAdd += current;

            if (toAdd != 0)
                AdrenalineGainPreviews[target] = toAdd;
            else
                AdrenalineGainPreviews.SafeRemove(target);
        }
        
        /// <summary>
        /// Returns current adrenaline plus the pending preview, capped at max. Only the upper bound
        /// is applied here.
        /// </summary>
        public int GetAdrenalineWithPreview(CharacterInstance target)
        {
            int result = target.Adrenaline;
            int max = target.GetCharacterValue(_maxAdrenaline);
            
            if (AdrenalineGainPreviews.TryGetValue(target, out var current))
                result += current;
            
            result = Mathf.Min(result, max);

            return result;
        }
        
        public void ClearPreviews()
        {
            AdrenalineGainPreviews.Clear();
        }
        
        
        public void AddSurge(PathContext path)
        {
            // Enemy owners never gain path surge. This overload calls the instance directly, so
            // the amount is not recorded in the dodge-gain cache.
            var instance = path?.Owner;
            
            if (instance.IsNull() || instance.IsEnemy())
                return;
            
            var surge = path!.Surge;
            instance.AddSurge(surge);
        }
        
        /// <summary>
        /// No clamping is applied to surge, unlike adrenaline.
        /// </summary>
        public void AddSurge(CharacterInstance unit, int surge)
        {
            // whether it is negative or not, we want to store the modification of surge value
            DodgeGain.AddInt(unit, surge);
            unit.AddSurge(surge);
        }
        
        public IEnumerator AddSurgeFeedback(CharacterInstance unit, int surge, Ability ability)
        {
            string feedback = AddSurgeAndGetFeedback(unit, surge);
            yield return CharacterFeedback.FeedbackAbility(feedback, unit, ability);
        }
        
        public IEnumerator AddSurgeFeedback(CharacterInstance unit, int surge, Status status)
        {
            string feedback = AddSurgeAndGetFeedback(unit, surge);
            yield return CharacterFeedback.FeedbackStatus(feedback, unit, status);
        }

        /// <summary>
        /// Runs at a new turn. Surge is kept if the unit has the keep-surge status, or if it has
        /// the max-speed ability and TurnOfLastHit is below Turns-1. For example, on turn 5 a unit
        /// last hit on turn 3 keeps its surge, while one hit on turn 4 loses it.
        /// </summary>
        public void NewTurnTryClearSurge(CharacterInstance unit)
        {
            if(unit.IsNull() || unit.HasStatus(_keepSurge))
                return;
            
            if(unit.HasAbility(_maxSpeed) && _trackedData.TurnOfLastHit(unit) < _flow.Turns-1)
                return;
            
            ClearSurge(unit);
        }
        
        public IEnumerator NewTurnStartDash(CharacterInstance unit)
        {
            if (unit.HasAbility(_startDash.ability))
                yield return AddSurgeFeedback(unit, _startDash.surgeBonus, _startDash.ability);
        }
        
        /// <summary>
        /// Only positive surge is removed, and the removal is not recorded in the dodge-gain cache.
        /// </summary>
        public void ClearSurge(CharacterInstance unit)
        {
            if(unit.Surge > 0)
                unit.AddSurge(-unit.Surge);
        }
        
        public int GetSurge(CharacterInstance unit)
        {
            if (unit.IsNull())
                return 0;
            return unit.Surge;
        }
        
        /// <summary>
        /// Tops surge up to the threshold. With surge 1 and threshold 4, the unit gains 3 and the
        /// feedback is shown. At or above the threshold nothing happens.
        /// </summary>
        public IEnumerator PlayerTurnEndBarricade(CharacterInstance unit, Ability ability, int surgeThreshhold)
        {
            if (unit.HasAbility(ability) && GetSurge(unit) < surgeThreshhold)
            {
                var bonus = surgeThreshhold - GetSurge(unit);
                yield return AddSurgeFeedback(unit, bonus, ability);
            }
        }
        
        public void ClearDodgeGainCache()
        {
            DodgeGain.Clear();
        }
        
        /// <summary>
        /// Net surge change recorded by AddSurge since the last cache clear.
        /// </summary>
        public int GetDodgeGain(CharacterInstance unit)
        {
            return DodgeGain.SafeGetValue(unit);
        }
        
        /// <summary>
        /// Adds power up to the max and shows the amount actually added. Any overflow feeds the
        /// power-mastery bonus. For example, with power 4 and max 5, adding 3 stores 5, shows +1,
        /// and the waste of 2 gives 2 × surgeBonus surge if the unit has that ability.
        /// </summary>
        public IEnumerator AddPower(CharacterInstance unit, int power, Ability ability)
        {
            int max = unit.GetCharacterValue(_maxPower);
            int current = GetPower(unit);

            int newValue = current + power;
            // Negative while under the cap. Only a positive waste triggers mastery.
            int waste = newValue - max;
            newValue = Mathf.Min(newValue, max);
            
            // When power is already at max nothing is stored or shown, but waste can still grant
            // surge.
            if (newValue != current)
            {
                _trackedData.SetPower(unit, newValue);
                // Power is kept outside the instance, so the instance's update callback is called
                // here after the change.
                unit.CallUpdateCallback();
                int added = newValue - current;
                string feedback = _powerFormat.Replace("[PWR]", added.ToCulture());
                yield return CharacterFeedback.FeedbackAbility(feedback, unit, ability);
            }

            if (waste > 0 && unit.HasAbility(_powerMastery.ability))
            {
                int bonus = waste * _powerMastery.surgeBonus;
                yield return AddSurgeFeedback(unit, bonus, _powerMastery.ability);
            }
        }
        
        public int GetPower(CharacterInstance unit)
        {
            return _trackedData.GetPower(unit);
        }
        
        public int MaxPower(CharacterInstance unit)
        {
            return unit.GetCharacterValue(_maxPower);
        }
        
        public bool IsAtMaxPower(CharacterInstance unit)
        {
            int max = MaxPower(unit);
            return GetPower(unit) >= max;
        }
        
        /// <summary>
        /// Max-power state is read before clearing, so a unit that was full and has rampage gets
        /// one bonus action.
        /// </summary>
        public IEnumerator ClearPower(CharacterInstance unit)
        {
            bool wasAtMaxPower = IsAtMaxPower(unit);
            int power = GetPower(unit);
            _trackedData.ClearPower(unit);
            if (wasAtMaxPower && unit.HasAbility(_rampage))
                yield return _bonusAction.AddBonusAction(unit, 1, _rampage);
        }
        
        /// <summary>
        /// Sets power straight to max, with no feedback, no update callback and no mastery check.
        /// </summary>
        public void SetMaxPower(CharacterInstance unit)
        {
            int max = MaxPower(unit);
            _trackedData.SetPower(unit, max);
        }
        
        /// <summary>
        /// Negative amounts use the negative format. Both formats default to the same string.
        /// </summary>
        private string AddSurgeAndGetFeedback(CharacterInstance unit, int surge)
        {
            AddSurge(unit, surge);
            string format = surge >= 0 ? _surgeFormat : _negativeSurgeFormat;
            return format.Replace("[SURGE]", surge.ToCulture());
        }
    }
}

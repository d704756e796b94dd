/*
 * Grants bonus movement points to a unit, counts how many bonuses each unit has won in the current
 * turn, and plays the matching feedback. AddBonusMovement applies the points and returns the final
 * amount. The AddBonusMovementFeedback coroutines call it through ApplyAndGetFeedback and, when
 * that amount is positive, show text feedback and then run the Dynamo and Tough Skin follow-up
 * effects. The per-unit counts live in a dictionary that TryClearCache empties whenever the flow
 * manager's turn counter or tactic map changes.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(ApplyBonusMovement), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(ApplyBonusMovement))]
    public class ApplyBonusMovement : RentetorScriptableObject
    {
        [SerializeField]
        private TacticMapFlowManager _flow;
        /// <summary>
        /// The [BONUS] token is replaced by the culture-formatted final point total, ability
        /// bonuses included.
        /// </summary>
        [SerializeField]
        private string _feedback = "+[BONUS] MOVE";
        [SerializeField]
        private SpecialActionProxy _spinningKick;
        [Header("Eri's Liveliness")]
        [SerializeField]
        private Ability _liveliness;
        [SerializeField]
        private int _livelinessBonusModifiers = 2;
        [Header("Fio's Dynamo")]
        [SerializeField]
        private Ability _dynamo;
        [SerializeField]
        private Modifiers _dynamoModifiers;
        [SerializeField]
        private int _dynamoCharges = 1;
        [SerializeField]
        private EChargeType _dynamoChargeType;
        [SerializeField]
        private string _dynamoFeedback;
        [Header("Tough Skin")]
        [SerializeField]
        private SToughSkin _toughSkin;
        [Header("Dash")]
        [SerializeField]
        private Ability _dash;
        [SerializeField]
        private int _dashBonusModifiers = 2;

        /// <summary>
        /// Turn and map seen by the last TryClearCache call; a change in either one resets the
        /// per-turn counts.
        /// </summary>
        private int _turn = -1;
        private TacticMapGraph _graph;
        private Dictionary<CharacterInstance, int> _bonusesWonThisTurn;

        /// <summary>
        /// Created on first use, with room for 10 units.
        /// </summary>
        private Dictionary<CharacterInstance, int> BonusesWonThisTurn => _bonusesWonThisTurn ??= new Dictionary<CharacterInstance, int>(10);
        
        public int AddBonusMovement(CharacterInstance unit, int bonusMovemenPoints)
        {
            // When CanMoveSelf returns true, nothing is granted or counted and 0 is returned,
            // which ApplyAndGetFeedback treats as no bonus.
            if (unit.CanMoveSelf()) return 0;
            
            // The reset must run before counting, so wins from an earlier turn or map do not add
            // to this one.
            TryClearCache();
            BonusesWonThisTurn.TryGetValue(unit, out var c);
            // The win is counted even if the final point total turns out to be zero or negative.
            BonusesWonThisTurn[unit] = c + 1;

            // Ability bonuses stack: a base of 1 with both Liveliness and Dash at their default of
            // 2 gives 1 + 2 + 2 = 5 points.
            if (unit.HasAbility(_liveliness)) bonusMovemenPoints += _livelinessBonusModifiers;
            if (unit.HasAbility(_dash)) bonusMovemenPoints += _dashBonusModifiers;
            
            unit.AddBonusMovement(bonusMovemenPoints);
            // Units that have Spinning Kick get it made available again after every granted bonus.
            if (unit.HasSpecialAction(_spinningKick)) unit.ForceAvailable(_spinningKick);
            return bonusMovemenPoints;
        }
        
        public IEnumerator AddBonusMovementFeedback(CharacterInstance unit, int bonusMovementPoints)
        {
            // Only the follow-up effects play here; the formatted text is not shown by this
            // overload.
            if(ApplyAndGetFeedback(unit, bonusMovementPoints, out var feedback)) yield return BonusEffects(unit);
        }

        public IEnumerator AddBonusMovementFeedback(CharacterInstance unit, int bonusMovementPoints, Ability ability)
        {
            if(ApplyAndGetFeedback(unit, bonusMovementPoints, out var feedback))
            {
                // The text is attributed to the given ability before the follow-up effects run.
                yield return CharacterFeedback.FeedbackAbility(feedback, unit, ability);
                yield return BonusEffects(unit);
            }
        }
        
        public IEnumerator AddBonusMovementFeedback(CharacterInstance unit, int bonusMovementPoints, Status status)
        {
            if(ApplyAndGetFeedback(unit, bonusMovementPoints, out var feedback))
            {
                yield return CharacterFeedback.FeedbackStatus(feedback, unit, status);
                yield return BonusEffects(unit);
            }
        }

        /// <summary>
        /// Reads without calling TryClearCache, so the count belongs to the turn and map of the
        /// last AddBonusMovement call. A unit that has no entry gives 0.
        /// </summary>
        public int GetBonusesWonThisTurn(CharacterInstance unit)
        {
            BonusesWonThisTurn.TryGetValue(unit, out var i);
            return i;
        }

        private bool ApplyAndGetFeedback(CharacterInstance unit, int bonusMovementPoints, out string feedback)
        {
            bonusMovementPoints = AddBonusMovement(unit, bonusMovementPoints);
            // A zero or negative total produces no feedback, no update callback and no follow-up
            // effects.
            if (bonusMovementPoints <= 0)
            {
                feedback = null;
                return false;
            }

            feedback = _feedback
                .Replace("[BONUS]", bonusMovementPoints.ToCulture());

            unit.CallUpdateCallback();
            return true;
        }
        
        private IEnumerator BonusEffects(CharacterInstance unit)
        {
            // Dynamo adds its modifiers with the configured charge type and charge count, then
            // shows its own feedback.
            if (unit.HasAbility(_dynamo))
            {
                unit.AddModifiers(_dynamoModifiers, _dynamoChargeType, _dynamoCharges);
                yield return CharacterFeedback.FeedbackAbility(_dynamoFeedback, unit, _dynamo);
            }
            // Tough Skin adds an adrenaline surge of dodgeBonus, and only when that bonus is
            // positive.
            if (unit.HasAbility(_toughSkin.ability) && _toughSkin.dodgeBonus > 0) yield return _toughSkin.applyAdrenaline.AddSurgeFeedback(unit, _toughSkin.dodgeBonus, _toughSkin.ability);
        }

        private void TryClearCache()
        {
            if(_flow.Turns != _turn || _graph != _flow.TacticMap) BonusesWonThisTurn.Clear();
            _turn = _flow.Turns;
            _graph = _flow.TacticMap;
        }
        
        [System.Serializable]
        private struct SToughSkin
        {
            public Ability ability;
            public int dodgeBonus;
            public ApplyAdrenaline applyAdrenaline;
        }
    }
}

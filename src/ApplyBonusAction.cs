/*
 * Grants bonus action points to a unit that has no action bonus yet, shows a feedback line, then
 * applies extra effects for the abilities the unit holds. Both AddBonusAction overloads share
 * AddBonus, which records the grant in the tracked units data, adds the points and builds the
 * text. The overloads differ only in whether the feedback is shown for an ability or for a status.
 * BonusEffects then checks Versatility, Bootup, Transmission and Tough Skin in that order, each
 * configured through the serialized fields.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
  [CreateAssetMenu (
    fileName = "ApplyBonusAction",
    menuName = "ValleLia/TacticMap/Attack/ApplyBonusAction"
  )]
  public class ApplyBonusAction: RentetorScriptableObject {

    /// <summary>
    /// Bootup settings: the status passed to AddStatus with 1, and a feedback line that is skipped
    /// when blank.
    /// </summary>
    [System.Serializable]
    private struct SBootup {
      public Ability ability;
      public Status status;
      public string  feedback;
    }

    [System.Serializable]
    private struct SToughSkin {
      public Ability ability;
      public int dodgeBonus;
      public ApplyAdrenaline applyAdrenaline;
    }

    /// <summary>
    /// Transmission settings: modifiers added with the given charge type and charge count, and a
    /// feedback line that is always shown.
    /// </summary>
    [System.Serializable]
    private struct STransmission {
      public Ability ability;
      public Characteristics.Modifiers modifiers;
      public EChargeType chargeType;
      public int charges;
      public string feedback;
    }

    [SerializeField]
    private UnitsTrackedData _unitsData;
    
    [HeaderAttribute("Versatility")]
    [SerializeField]
    private Ability _versatility;

    /// <summary>
    /// [BONUS] becomes the point count, so 2 points with the default text reads "+2 action".
    /// </summary>
    [SerializeField] private string _feedback = "+[BONUS] action";
    [SerializeField] private int _versatilityBonusMovement = 3;
    [SerializeField] private ApplyBonusMovement _bonusMovement;

    [HeaderAttribute("Bootup")]
    [SerializeField]
    private SBootup _bootup;
      
    [HeaderAttribute("Transmission")]
    [SerializeField]
    private STransmission _transmission;
      
    [HeaderAttribute("Tough Skin")]
    [SerializeField]
    private SToughSkin _toughSkin;

    /// <summary>
    /// Apply an BonusActionData through an Ability.
    /// </summary>
    public IEnumerator AddBonusAction (CharacterInstance unit, int bonusActionPoints, Ability ability) {
      // A unit that already has an action bonus gets nothing: no points, no feedback and no bonus
      // effects.
      if (unit.HasActionBonus()) {
        yield break;
      }

      string addFeedback = AddBonus( unit, bonusActionPoints, ability );
      yield return CharacterFeedback.FeedbackAbility( addFeedback, unit, ability );
      yield return BonusEffects(unit);
    }

    /// <summary>
    /// Apply an BonusActionData through a StatusData.
    /// </summary>
    public IEnumerator AddBonusAction (CharacterInstance unit, int bonusActionPoints, Status status, Ability ability) {
      if (unit.HasActionBonus()) {
        yield break;
      }

      string addFeedback = AddBonus( unit, bonusActionPoints, ability );
      yield return CharacterFeedback.FeedbackStatus( addFeedback, unit, status );
      yield return BonusEffects(unit);
    }

    private string AddBonus (CharacterInstance unit, int bonusActionPoints, Ability ability) {
      // The ability argument is recorded in both overloads, including the one that shows status
      // feedback.
      _unitsData.AddBonusAction( unit, ability );
      unit.AddBonusActionPoints( bonusActionPoints );
      return _feedback.Replace( "[BONUS]", bonusActionPoints.ToCulture() );
    }

    /// <summary>
    /// Each check is independent, so a unit with several of these abilities receives every matching
    /// effect, each waiting on its feedback before the next starts.
    /// </summary>
    private IEnumerator BonusEffects(CharacterInstance unit) {
      // Versatility
      if ( unit.HasAbility( _versatility ) ) {
        yield return _bonusMovement.AddBonusMovementFeedback(
          unit,
          _versatilityBonusMovement,
          _versatility
        );
      }

      // Bootup
      if ( unit.HasAbility( _bootup.ability ) ) {
        unit.AddStatus( _bootup.status, 1 );
        if ( !_bootup.feedback.IsNullOrWhitespace() ) {
          yield return CharacterFeedback.FeedbackAbility( _bootup.feedback, unit, _bootup.ability );
        }
      }

      // Transmission
      if ( unit.HasAbility( _transmission.ability ) ) {
        unit.AddModifiers( _transmission.modifiers, _transmission.chargeType, _transmission.charges );
        yield return CharacterFeedback.FeedbackAbility( _transmission.feedback, unit, _transmission.ability );
      }
      
      // Tough Skin
      if (unit.HasAbility (_toughSkin.ability) && _toughSkin.dodgeBonus > 0) {
        yield return _toughSkin.applyAdrenaline.AddSurgeFeedback (unit, _toughSkin.dodgeBonus, _toughSkin.ability);
      }
    }


  }
}

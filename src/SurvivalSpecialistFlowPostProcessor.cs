/*
 * Restores health to party members who have the required ability and have kept their full
 * movement. A routine runs only when some party member has the ability, and it shows an ability
 * feedback before each heal.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools.FSM;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "SurvivalSpecialistFlowPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/SurvivalSpecialistFlowPostProcessor")]
	public class SurvivalSpecialistFlowPostProcessor : FlowPostProcessor {
		[SerializeField] CharacterParty _party;
		[SerializeField] Ability _requiredAbility;
		[SerializeField] Characteristic _health;
		[SerializeField] Characteristic _movement;
		[SerializeField] IntValueRef _restoredHPs;

		protected override bool PostProcess(out IEnumerator postProcess) {
			// Any unit with the ability is enough to start the routine; which units actually heal
			// is decided per unit inside it.
			foreach (CharacterInstance unit in _party.Instances) {
				if (unit.HasAbility(_requiredAbility)) {
					postProcess = PostProcess();
					return true;
				}
			}

			postProcess = null;
			return false;
		}
		
		bool IsValid (CharacterInstance unit) {
			if (!unit.HasAbility(_requiredAbility)) return false;

			// Valid only when current movement points equal the movement characteristic, so any
			// movement spent disqualifies the unit.
			return unit.GetCharacterValue(_movement) == unit.MovementPoints;
		}
		
		IEnumerator PostProcess() {
			foreach (CharacterInstance unit in _party.Instances) {
				if (IsValid(unit)) {
					// The feedback completes before the heal is applied to this unit.
					yield return CharacterFeedback.FeedbackAbility(_requiredAbility.DisplayName, unit, _requiredAbility);
					// The current health characteristic value is passed to Heal as its second
					// argument, alongside the configured amount.
					int lostHp = unit.GetCharacterValue(_health);
					unit.Heal(_restoredHPs.GetValue, lostHp);
				}
				
			}
		}
	}
}

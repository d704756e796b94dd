/*
 * Gives a surge bonus to a unit with the daredevil ability when its path ends at a different
 * altitude than it started. This happens at most once per unit per turn. The turn of each grant is
 * stored per unit, and the store is wiped whenever the flow manager's active map changes.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "DaredevilPathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(DaredevilPathPostProcessor))]
	class DaredevilPathPostProcessor : PathPostProcessor
	{
		[SerializeField]
		int _surgeBonus = 1;
	
		[SerializeField]
		private Ability _daredevil;
		[SerializeField]
		ApplyAdrenaline _applyAdrenaline;
		[SerializeField]
		TacticMapFlowManager _flow;

		/// <summary>
		/// Maps each unit to the turn number in which it last received the bonus.
		/// </summary>
		Dictionary<CharacterInstance, int> _latestTurnAppliedBonus;
		Dictionary<CharacterInstance, int> LatestTurnAppliedBonus => _latestTurnAppliedBonus ??= new Dictionary<CharacterInstance, int>(30);
		TacticMapGraph ActiveGraphDuringLatestBonus { get; set; }

		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			if (!path.Owner.HasAbility(_daredevil) || path.Origin.HasSameAltitude(path.Target) || !IsFirstAltitudeChangeThisTurn(path.Owner))
			{
				postProcess = null;
				return false;
			}

			postProcess = PostProcess(path);
			return true;
		}

		/// <summary>
		/// Returns true when the map has changed, when the unit has no record, or when its record
		/// is from an earlier turn. For example, a bonus recorded in turn 4 blocks further climbs
		/// in turn 4 but allows one in turn 5.
		/// </summary>
		bool IsFirstAltitudeChangeThisTurn(CharacterInstance unit)
		{
			if (_flow.TacticMap != ActiveGraphDuringLatestBonus)
			{
				ActiveGraphDuringLatestBonus = _flow.TacticMap;
				LatestTurnAppliedBonus.Clear();
				return true;
			}

			return !LatestTurnAppliedBonus.TryGetValue(unit, out int latestTurn) || latestTurn < _flow.Turns;
		}

		private IEnumerator PostProcess(PathContext path)
		{
			// The turn is stored when the enumerator runs, not when the override accepts the path.
			// An accepted path whose enumerator never runs leaves no record.
			LatestTurnAppliedBonus[path.Owner] = _flow.Turns; 
			yield return _applyAdrenaline.AddSurgeFeedback(path.Owner, _surgeBonus, _daredevil);
		}
	}
}

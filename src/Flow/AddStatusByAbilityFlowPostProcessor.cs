/*
 * Flow post-process that grants statuses from abilities: for every unit in the player party, each
 * entry whose ability that unit has adds the entry's status. All of the work runs on the first
 * step of the returned enumerator, which then ends.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	[CreateAssetMenu(fileName = "AddStatusByAbilityFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/AddStatusByAbilityFlowPostProcessor")]
	internal class AddStatusByAbilityFlowPostProcessor : FlowPostProcessor
	{
		[SerializeField]
		private CharacterParty _playerParty;
		[SerializeField]
		private List<SEntry> _entries;

		/// <summary>
		/// Always reports a post-process; nothing is applied until the caller iterates the
		/// enumerator.
		/// </summary>
		protected override bool PostProcess(out IEnumerator postProcess)
		{
			postProcess = PostProcess();
			return true;
		}

		private IEnumerator PostProcess()
		{
			foreach (var unit in _playerParty.Instances)
			{
				foreach (var entry in _entries)
				{
					if (unit.HasAbility(entry.ability))
						unit.AddStatus(entry.status, true);
				}
			}
			yield break;
		}

		[System.Serializable]
		private struct SEntry
		{
			public Ability ability;
			public Status status;
		}
	}
}

/*
 * While a unit has the stun status, extra weapon modifiers are applied to it. Adding or removing
 * that status toggles the modifiers and then reinitialises the unit's module action points.
 */
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
	[CreateAssetMenu(fileName = "StunComputer", menuName = "ValleLia/Statuses/StunComputer")]
	public class StunComputer : StatusComputer
	{
		[SerializeField] private Status _stun;
		[SerializeField] private Modifiers _weaponModifiers;

		protected override void Add(CharacterInstance unit, Status status)
		{
			Process(unit, status, true);
		}

		protected override void Remove(CharacterInstance unit, Status status)
		{
			Process(unit, status, false);
		}

		private void Process(CharacterInstance unit, Status status, bool toggle)
		{
			// Statuses other than the configured stun are ignored.
			if (status == _stun)
			{
				unit.AddModifiers(_weaponModifiers, toggle);
				unit.InitModulesActionPoints();
			}
		}
	}
}

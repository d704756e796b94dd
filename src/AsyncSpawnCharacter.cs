/*
 * Wraps a character's initialization coroutine so callers can yield on it. The constructor starts
 * the unit's Init routine right away, and the object keeps waiting until that routine finishes.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	public class AsyncSpawnCharacter : CustomYieldInstruction
	{
		WaitForRentetorCoroutine _routine;
		public CharacterInstance instance;

		public AsyncSpawnCharacter(CharacterInstance unit, CharacterMissionConfig config, CharacterSheet sheet, Characteristic health, EDirection direction)
		{
			_routine = CoroutineHelper.StartCoroutine(unit.Init(config, sheet, health, direction));
			instance = unit;
		}

		/// <summary>
		/// This stays true only while the started routine exists and still reports that it is
		/// waiting. A null routine counts as already finished.
		/// </summary>
		public override bool keepWaiting
		{
			get
			{
				return _routine != null && _routine.keepWaiting;
			}
		}
	}
}

/*
 * Scriptable asset holding one unit and an animation name. Set and Clear replace the pair
 * together, and Matches holds only for that same non-null unit while the name is non-empty.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	[CreateAssetMenu(fileName = "AttackAnimationOverrideContext", menuName = "ValleLia/TacticMap/Attack/AttackAnimationOverrideContext")]
	public class AttackAnimationOverrideContext : RentetorScriptableObject
	{
		public CharacterInstance Unit { get; private set; }
		public string OverridenAnimation { get; private set; }

		public void Set(CharacterInstance unit, string animation)
		{
			Unit = unit;
			OverridenAnimation = animation;
		}
		public void Clear()
		{
			Unit = null;
			OverridenAnimation = null;
		}
		public bool Matches(CharacterInstance unit) => unit.IsNotNull() && Unit == unit && OverridenAnimation.IsNullOrEmpty() == false;
	}
}

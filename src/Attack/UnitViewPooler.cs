/*
 * Serializable pool of character views; the private constructor only forwards the count to the
 * base pooler.
 */
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	[System.Serializable]
	public class UnitViewPooler : BehaviourPooler<CharacterInstanceView>
	{
		private UnitViewPooler(int count) : base(count) { }
	}
}

/*
 * A list asset of MinerInstance entries that MinerFactory clears and fills.
 */
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "MinerInstanceList", menuName = "ValleLia/TacticMap/Miners/MinerInstanceList")]
	public class MinerInstanceList : ListValue<MinerInstance>
	{
	}
}

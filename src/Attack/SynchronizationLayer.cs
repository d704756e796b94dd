/*
 * Empty scriptable asset type creatable from the editor menu; it holds no data or behaviour.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	[CreateAssetMenu(fileName = "SynchronizationLayer.syncLayer.asset", menuName = "ValleLia/TacticMap/Synchronizations/SynchronizationLayer")]
	internal class SynchronizationLayer : RentetorScriptableObject
	{
	}
}

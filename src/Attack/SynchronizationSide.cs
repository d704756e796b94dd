/*
 * Asset type with no data of its own; its instances serve only as keys that identify a portrait
 * side.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SynchronizationSide.syncSide.asset", menuName = "ValleLia/TacticMap/Synchronizations/SynchronizationSide")]
    class SynchronizationSide : RentetorScriptableObject
    {
    }
}

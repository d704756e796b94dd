/*
 * Shared asset reference to a BossInstance; BossInstanceFactory stores each spawned boss here.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "BossInstanceReference", menuName = "ValleLia/TacticMap/Boss/BossInstanceReference")]
    public class BossInstanceReference : Reference<BossInstance>
    {
    }
}

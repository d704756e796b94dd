/*
 * List row type for the miner controller, binding a miner to its selectable miner UI.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/MinerInstanceUIControllerItem")]
    internal class MinerInstanceUIControllerItem : UIControllerItem<MinerInstance, MinerInstanceReference, MinerInstanceUiElement, MinerInstanceUI>
    {
    }
}

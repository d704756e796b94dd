using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding.UI
{
    /// <summary>
    /// A view of a boss sheet made of BossSheetUiElements.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/UI/BossSheetUi")]
    public class BossSheetUi : SelectableUI<BossSheet, Reference<BossSheet>, BossSheetUiElement>
    {
    }
}

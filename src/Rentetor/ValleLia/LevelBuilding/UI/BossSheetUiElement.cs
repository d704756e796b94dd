using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.LevelBuilding.UI
{
    /// <summary>
    /// Base of the parts of a boss sheet view.
    /// </summary>
    public abstract class BossSheetUiElement : SelectableUiElement<BossSheet>
    {
    }
}

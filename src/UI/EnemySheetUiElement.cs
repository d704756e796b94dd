/*
 * Abstract base for one entry of the enemy-sheet selectable list.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class EnemySheetUiElement : SelectableUiElement<EnemySheet>
    {
    }
}

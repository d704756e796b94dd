/*
 * Declares the selectable list UI for enemy sheets, whose entries are EnemySheetUiElement items
 * keyed by Reference<EnemySheet>.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;

namespace Rentetor.ValleLia.TacticMap.UI
{ 
    internal class EnemySheetUI : SelectableUI<EnemySheet, Reference<EnemySheet>, EnemySheetUiElement>
    {
    }
}

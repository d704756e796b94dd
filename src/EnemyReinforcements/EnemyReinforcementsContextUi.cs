/*
 * Binds the generic selectable UI and its element base type to enemy reinforcement contexts and
 * their references.
 */
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap.EnemyReinforcements
{
    internal class EnemyReinforcementsContextUi : SelectableUI<EnemyReinforcementsContext, EnemyReinforcementsContextReference, EnemyReinforcementsContextUiElement> { }
    internal abstract class EnemyReinforcementsContextUiElement : SelectableUiElement<EnemyReinforcementsContext> { }
}

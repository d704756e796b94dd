/*
 * Provides an attack preview for an interactible aimed at a node.
 */
namespace Rentetor.ValleLia.TacticMap.Props
{
    public interface IInteractibleAttackProvider
    {
        AttackContext GetAttackPreview(InteractibleContext context, Pathfinding.Node target);
    }
}

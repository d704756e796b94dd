/*
 * Provides a path preview for an interactible aimed at a node.
 */
namespace Rentetor.ValleLia.TacticMap.Props
{
    public interface IInteractiblePathProvider
    {
        PathContext GetPathPreview(InteractibleContext context, Pathfinding.Node target);
    }
}

/*
 * Interactible that reports how many additional targets it has and fills valid targets into a
 * context.
 */
namespace Rentetor.ValleLia.TacticMap.Props
{
    public interface IAdditionalTargetsInteractible : IInteractible
    {
        int AdditionalTargetsCount();
        void FillValidTargets(InteractibleContext context);
    }
}

/*
 * Visibility levels: hidden, ground or gameplay.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public enum EVisibilityState
    {
        Hidden,
        Ground,
        Gameplay
    }
}

/*
 * Walking effect kinds. None is fixed at 100, apart from the other values.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public enum EWalkingFxType
    {
        Footstep,
        Dust,
        Land,
        MoveStart,
        MoveEnd,
        Jump,
        None = 100,
    }
}

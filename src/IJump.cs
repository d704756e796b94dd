/*
 * Contract for objects that supply a jump animation context.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public interface IJump
    {
        JumpAnimationContext GetJumpAnimationContext();
    }
}

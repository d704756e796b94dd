namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Jump contract with a callback for jumping over something.
    /// </summary>
    public interface IJumpOver : IJump
    {
        void OnJumpOver();
    }
}

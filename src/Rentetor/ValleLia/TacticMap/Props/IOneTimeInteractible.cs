namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// Marks a prop module that can be interacted with only once.
    /// </summary>
    public interface IOneTimeInteractible
    {
    }
}

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// Something that modifier sets can be added to and taken out of again.
    /// </summary>
    public interface IModifiers
    {
        void Add(Modifiers modifiers);

        void Remove(Modifiers modifiers);
    }
}

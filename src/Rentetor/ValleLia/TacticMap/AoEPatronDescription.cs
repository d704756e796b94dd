namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// The text of a described area pattern.
    /// </summary>
    public readonly struct AoEPatronDescription
    {
        public AoEPatronDescription(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}

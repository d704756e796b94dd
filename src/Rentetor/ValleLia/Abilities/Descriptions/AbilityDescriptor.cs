namespace Rentetor.ValleLia.Abilities.Descriptions
{
    /// <summary>
    /// Describes the abilities that one system (a computer, a table) gives effects to, from that
    /// system's own data; it returns false for the abilities it does not know.
    /// </summary>
    public abstract class AbilityDescriptor : RentetorScriptableObject
    {
        public abstract bool TryGetDescription(Ability ability, out AbilityDescription description);

        public abstract bool TryGetType(Ability ability, out AbilityType type);
    }
}

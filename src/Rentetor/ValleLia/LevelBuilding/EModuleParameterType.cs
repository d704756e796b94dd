namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Kind of value a tile gives for a module parameter.
    /// </summary>
    public enum EModuleParameterType
    {
        EPatron,
    }
}

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Kind of value a tile gives for a module parameter.
    /// </summary>
    public enum EModuleParameterType
    {
        EInt = 0,
        EString = 1,
        EAnimation = 2,
        ETileRef = 3,
        EEnemySheet = 4,
        EPatron = 5,
        EWeapon = 6,
        EDirection = 7,
        ETilesList = 8,
    }
}

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// How an enemy placed on a spawn point starts the fight.
    /// </summary>
    public enum EEnemySpawnPointTag
    {
        Ambush = 0,
        Sleeping = 1,
    }
}

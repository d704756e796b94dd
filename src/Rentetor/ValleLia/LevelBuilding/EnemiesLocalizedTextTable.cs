using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A localized text per enemy sheet (its description), the entry of a sheet named by the sheet's asset name.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemiesLocalizedTextTable", menuName = "ValleLia/LevelBuilding/EnemiesLocalizedTextTable")]
    public class EnemiesLocalizedTextTable : AssetListTextTable<EnemySheet>
    {
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Every enemy sheet, to find again by id the enemies a save or a reinforcement context names.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemySheetsTable", menuName = "ValleLia/LevelBuilding/EnemySheetsTable")]
    public class EnemySheetsTable : RentetorScriptableObject
    {
        [SerializeField] private List<EnemySheet> _sheets = new List<EnemySheet>();

        /// <summary>
        /// The sheet with the id, or null.
        /// </summary>
        public EnemySheet GetSheet(string uniqueId)
        {
            foreach (var sheet in _sheets)
            {
                if (sheet != null && sheet.UniqueId == uniqueId)
                {
                    return sheet;
                }
            }
            return null;
        }
    }
}

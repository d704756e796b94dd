using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A set of prisoner sheets (every prisoner, or the ones an objective counts), telling apart the prisoners of
    /// war from the cadets.
    /// </summary>
    [CreateAssetMenu(fileName = "PrisonerSheetsTable", menuName = "ValleLia/LevelBuilding/PrisonerSheetsTable")]
    public class PrisonerSheetsTable : RentetorScriptableObject
    {
        [SerializeField] private List<PrisonerSheet> _cadets = new List<PrisonerSheet>();
        [SerializeField] private List<PrisonerSheet> _pows = new List<PrisonerSheet>();

        public bool Contains(PrisonerSheet sheet) => sheet != null && (_cadets.Contains(sheet) || _pows.Contains(sheet));

        /// <summary>
        /// Whether the sheet is one of the table's prisoners of war.
        /// </summary>
        public bool IsPOW(PrisonerSheet sheet) => sheet != null && _pows.Contains(sheet);

        /// <summary>
        /// The sheet with the id, or null.
        /// </summary>
        public PrisonerSheet GetSheet(string uniqueId)
        {
            foreach (var sheet in _cadets)
            {
                if (sheet != null && sheet.UniqueId == uniqueId)
                {
                    return sheet;
                }
            }
            foreach (var sheet in _pows)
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

using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons.UI
{
    /// <summary>
    /// Draws an area pattern, as drawn for the North facing, on a square grid of cells centred on the pivot: the
    /// cells the pattern covers are shown, the others hidden. The cells are listed row by row from the top, x going
    /// right and y going up; a pattern cell outside the grid is not drawn.
    /// </summary>
    [AddComponentMenu("ValleLia/Weapons/UI/AoEPatronView")]
    public class AoEPatronView : MonoBehaviour
    {
        [SerializeField] private int _gridSize = 5;
        [SerializeField] private List<GameObject> _cells = new List<GameObject>();

        /// <summary>
        /// Shows the pattern; a null one hides every cell.
        /// </summary>
        public void Setup(AoEPatron patron)
        {
            foreach (var cell in _cells)
            {
                if (cell != null)
                {
                    cell.SetActive(false);
                }
            }

            if (patron == null)
            {
                return;
            }

            int center = _gridSize / 2;
            foreach (var offset in patron)
            {
                int column = center + offset.x;
                int row = center - offset.y;
                if (column < 0 || column >= _gridSize || row < 0 || row >= _gridSize)
                {
                    continue;
                }
                int index = row * _gridSize + column;
                if (index < _cells.Count && _cells[index] != null)
                {
                    _cells[index].SetActive(true);
                }
            }
        }
    }
}

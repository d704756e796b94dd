using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Changes the grid cell size and puts it back so the grid redraws even when nothing else
    /// moved.
    /// </summary>
    public class ForceRefreshGrid : MonoBehaviour
    {
        [SerializeField] private Grid _grid = default;
        [SerializeField] private bool _inOneFrame = true;
        [SerializeField] private float _amplitude = 0;
        private Vector3 CellSize { get; set; }

        private void Awake()
		{
            CellSize = _grid.cellSize;    
		}

        private void Update()
        {
            // A zero amplitude still needs a nonzero change, so a step scaled to the cell width,
            // large enough to survive float rounding and Vector3's approximate ==, is used.
            float amplitude = _amplitude > 0 ? _amplitude : Mathf.Max(Mathf.Abs(CellSize.x), 1f) * 1e-4f;
            var cellSize = CellSize + amplitude * Vector3.right;

            // In one frame both writes land before rendering; otherwise the size alternates each
            // frame, e.g. width 1 then 1 + amplitude.
            if (_inOneFrame)
            {
                _grid.cellSize = cellSize;
                _grid.cellSize = CellSize;
            }
            else
            {
                if (_grid.cellSize == CellSize)
                {
                    _grid.cellSize = cellSize;
                }
                else
                {
                    _grid.cellSize = CellSize;
                }
            }
        }
    }
}

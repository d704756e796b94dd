/*
 * Keeps the unit and cell positions to reveal, and on each reveal or disable writes every array
 * onto the material along with a count taken from that array's length; without a material, only
 * the properties change.
 */
using System;
using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// The cells and units the see-through material reveals through what hides them: positions
    /// with the elevation in z. Revealing sets them on the material, disabling empties them.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterVisibilityData", menuName = "Rentetor/Rendering/CharacterVisibilityData")]
    public class CharacterVisibilityData : RentetorScriptableObject
    {
        /// <summary>
        /// Each array property has a matching count property, and Apply sets both from the same
        /// array.
        /// </summary>
        private const string UnitsProperty = "_SeeThroughUnits";
        private const string UnitCountProperty = "_SeeThroughUnitCount";
        private const string CellsProperty = "_SeeThroughCells";
        private const string CellCountProperty = "_SeeThroughCellCount";

        [SerializeField] private Material _material;

        public Vector3[] Units { get; private set; } = Array.Empty<Vector3>();

        public Vector3[] Cells { get; private set; } = Array.Empty<Vector3>();

        /// <summary>
        /// Null arrays count as empty.
        /// </summary>
        public void RevealSeeTroughCells(Vector3[] units, Vector3[] cells)
        {
            // Null becomes an empty array, so Units.Length and Array.ConvertAll in Apply never
            // receive null.
            Units = units ?? Array.Empty<Vector3>();
            Cells = cells ?? Array.Empty<Vector3>();
            Apply();
        }

        public void DisableSeeTroughCells()
        {
            Units = Array.Empty<Vector3>();
            Cells = Array.Empty<Vector3>();
            Apply();
        }

        private void Apply()
        {
            // Without a material, Units and Cells still hold the new positions, but the material
            // keeps its earlier values.
            if (_material == null)
            {
                return;
            }
            _material.SetVectorArray(UnitsProperty, ToVector4(Units));
            _material.SetInt(UnitCountProperty, Units.Length);
            _material.SetVectorArray(CellsProperty, ToVector4(Cells));
            _material.SetInt(CellCountProperty, Cells.Length);
        }

        private static Vector4[] ToVector4(Vector3[] positions)
        {
            // The cast keeps x, y and the elevation in z, and sets w to 0; for example, (3, 4, 1)
            // becomes (3, 4, 1, 0).
            return Array.ConvertAll(positions, p => (Vector4)p);
        }
    }
}

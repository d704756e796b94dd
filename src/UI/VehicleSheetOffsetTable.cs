/*
 * Stores a position offset for each vehicle sheet as an editable asset and hands it out on
 * request. A sheet without an entry returns false.
 */
namespace Rentetor.ValleLia.TacticMap.UI {
    using Sirenix.OdinInspector;
    using System;
    using UnityEngine;
    using Tools;
    using Vehicles;
    using Tools.Generic;

    [CreateAssetMenu(fileName = "VehicleSheetOffsetTable", menuName = "ValleLia/TacticMap/Vehicles/VehicleSheetOffsetTable")]
    public class VehicleSheetOffsetTable : RentetorScriptableObject {

        [SerializeField] private VehicleOffsetDictionary _table;

        public bool TryGetOffset(VehicleSheet sheet, out Vector3 offset) {
            return _table.TryGetValue(sheet, out offset);
        }

        /// <summary>
        /// These closed generic subclasses give Unity's serializer concrete types for the pair and
        /// the dictionary.
        /// </summary>
        [Serializable] private class VehicleOffsetPair : Pair<VehicleSheet, Vector3> { }
        [Serializable] private class VehicleOffsetDictionary : SerializedDictionary<VehicleSheet, Vector3, VehicleOffsetPair> { }
    }
}

/*
 * Serializable snapshot of a delayed vehicle invocation that keeps only its coordinates, ids and
 * countdown as plain data.
 */
using System;
using Rentetor.ValleLia.Vehicles;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
    [Serializable]
    public struct DelayedVehicleData {
        public Vector3Int node;
        public string userId;
        public int turnsBeforeSpawn;
        public string vehicleSheetId;

        public DelayedVehicleData(DelayedVehicleInvocation delayedVehicle) {
            // A missing node gives default coordinates (0,0,0), and a missing user or sheet leaves
            // its id null, so readers must handle both.
            node = delayedVehicle.Node?.BaseCoordinates ?? default;
            userId = delayedVehicle.User != null ? delayedVehicle.User.UniqueId : null;
            turnsBeforeSpawn = delayedVehicle.TurnsBeforeSpawn;
            vehicleSheetId = delayedVehicle.Sheet?.UniqueId;
        }
    }
}

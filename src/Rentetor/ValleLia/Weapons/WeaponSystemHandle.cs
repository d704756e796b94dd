using System;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// Serialized name of a weapon system by its id, for the tables that must not load the system asset itself.
    /// </summary>
    [Serializable]
    public class WeaponSystemHandle
    {
        [SerializeField] private string _id = "";

        /// <summary>
        /// The weapon system's unique id.
        /// </summary>
        public string Id => _id;
    }
}

using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// A kind of value that sheets give a base for and modifiers change (health, movement, damage,
    /// range, ...). The asset itself holds no value; it is the key.
    /// </summary>
    [CreateAssetMenu(fileName = "Characteristic", menuName = "ValleLia/Characteristics/Characteristic")]
    public class Characteristic : RentetorScriptableObject, IUniqueId
    {
        /// <summary>
        /// The asset name is the id, so renaming an asset changes its id.
        /// </summary>
        public string UniqueId => name;
        public string DisplayName => ToString();

        /// <summary>
        /// Keeps text before the first dot, e.g. "Damage.v2" shows "Damage".
        /// </summary>
        public override string ToString() => name.Split('.')[0];
    }
}

using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// A trait or skill a unit or weapon has (perk, passive, special-action unlock); computers and
    /// tables check for it and key their effects on it.
    /// </summary>
    [CreateAssetMenu(fileName = "Ability", menuName = "ValleLia/Abilities/Ability")]
    public class Ability : RentetorScriptableObject, IUniqueId
    {
        /// <summary>
        /// The asset name is the id, so renaming an asset changes its id.
        /// </summary>
        public string UniqueId => name;
        public string DisplayName => ToString();

        /// <summary>
        /// Keeps text before the first dot, e.g. "Dash.v2" shows "Dash".
        /// </summary>
        public override string ToString() => name.Split('.')[0];
    }
}

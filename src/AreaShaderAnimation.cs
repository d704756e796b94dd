using Rentetor.ValleLia.TacticMap.Attack;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Animates the shader settings of a material used to display a <see cref="DelayedHit"/>.
    /// </summary>    
    public abstract class AreaShaderAnimation : RentetorScriptableObject
    {
        /// <summary>
        /// Coroutine that drives the material's shader properties for one delayed hit. Callers
        /// yield on it for the length of the effect.
        /// </summary>
        public abstract IEnumerator PlayAnim(DelayedHit delayedHit, Material material);

        public override string ToString()
        {
            // Drops the table prefix from the asset name for display. For example,
            // "DelayedHitShaders.table Bite" becomes "Bite".
            return name.Replace("DelayedHitShaders.table ", string.Empty);
        }
    }
}

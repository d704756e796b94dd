using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage {
    /// <summary>
    /// Base for asset-configured rules that adjust a DamageContext, mostly by adding modifiers or
    /// hit feedback.
    /// </summary>
    public abstract class DamageComputer : RentetorScriptableObject {
        /// <summary> Computes target damage.  </summary>
        protected abstract void Compute(DamageContext context);

        /// <summary> Computes target damage.  </summary>
        public void Apply(DamageContext context) => Compute(context);
    }
}

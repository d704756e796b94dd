/*
 * Holds a configured set of modifiers with a charge type, a charge count and a cumulative flag,
 * all exposed read-only.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Rentetor.ValleLia.Characteristics;

namespace Rentetor.ValleLia.TacticMap
{
    public class LimitedModifier : RentetorScriptableObject
    {
        public EChargeType ChargeType => _chargeType;
        public Modifiers Mods => _mods;
        public int ChargeCount => _chargeCount;
        public bool Cumulative => _cumulative;

        /// <summary>
        /// New assets start as cumulative.
        /// </summary>
        [SerializeField] private bool _cumulative = true;
        [SerializeField] private Modifiers _mods;
        [SerializeField] private EChargeType _chargeType;
        [SerializeField] private int _chargeCount;
    }
}

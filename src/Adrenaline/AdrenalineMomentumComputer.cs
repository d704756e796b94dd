/*
 * Turns a path's momentum into adrenaline for the path owner by multiplying it by two configured
 * values.
 */
using Rentetor.ValleLia.Abilities;
using Sirenix.OdinInspector;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineMomentumComputer", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineMomentumComputer")]
    public class AdrenalineMomentumComputer : AdrenalineComputer
    {
        [ShowIf(nameof(ShowCreateBonus), Animate = false)]
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private IntValue _bonusPerMomentumPoint;
        private bool ShowCreateBonus => _bonusPerMomentumPoint == null;
        
        /// <summary>
        /// Unlike _bonusPerMomentumPoint, this field has no ShowIf, so it is always visible.
        /// </summary>
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private IntValue _momentumComputerBonusPerMomentum;
        /// <summary>
        /// Uses the same product that Compute applies. For example, values of 2 and 5 give 10 per
        /// momentum point.
        /// </summary>
        public int TotalBonusFactor => _bonusPerMomentumPoint.GetValue * _momentumComputerBonusPerMomentum.GetValue;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
            // For example, momentum 3 × 2 × 5 adds 30. Zero momentum still writes a 0 entry for
            // the owner.
            var adrenaline = path.Momentum;
            adrenaline *= _bonusPerMomentumPoint.GetValue;

            adrenaline *= _momentumComputerBonusPerMomentum.GetValue;
            context.Add(path.Owner, adrenaline);
        }
    }
}

/*
 * Rewards movement: it counts the path's jumps that carry a positive bonus and credits the path
 * owner with that count times the per-jump value.
 */
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineJumpComputer", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineJumpComputer")]
    public class AdrenalineJumpComputer : AdrenalineComputer
    {
        [ShowIf(nameof(ShowCreateBonus), Animate = false)]
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private IntValue _bonusPerJump;
        private bool ShowCreateBonus => _bonusPerJump == null;

        public int TotalBonusFactor => _bonusPerJump.GetValue;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
            var count = 0;
            foreach (var step in path.Jumps)
            {
                // Jumps with a zero or negative bonus are not counted. For example, bonuses of 1,
                // 0 and 2 with _bonusPerJump at 3 give 2 × 3 = 6.
                if (step.bonus > 0)
                {
                    count++;
                }
            }
            // This runs even when the count is 0, which records a 0 entry for the owner.
            context.Add(path.Owner, count * _bonusPerJump.GetValue);
        }
    }
}

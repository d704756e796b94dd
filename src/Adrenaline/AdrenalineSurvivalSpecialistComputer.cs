/*
 * Charges the path owner the adrenaline cost that the survival-specialist graph computer reports
 * for the path.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Path;
using Sirenix.OdinInspector;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineSurvivalSpecialistComputer", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineSurvivalSpecialistComputer")]
    class AdrenalineSurvivalSpecialistComputer : AdrenalineComputer
    {
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private SurvivalSpecialistGraphComputer _survivalSpecialistComputer;


        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
            var survivalCost = _survivalSpecialistComputer.GetAdrenalineCost(path);

            // Only positive costs are applied, so this computer can only lower adrenaline. For
            // example, a cost of 4 adds -4, while a cost of 0 writes no entry.
            if (survivalCost > 0)
            {
                context.Add(path.Owner, -survivalCost);
            }
        }
    }
}

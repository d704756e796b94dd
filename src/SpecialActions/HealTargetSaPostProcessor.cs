using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Heal;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    /// <summary>
    /// After a special action given by the ability (a strategic asset such as a medkit drop), heals the unit standing
    /// on the action's target node by a fixed amount.
    /// </summary>
    [UnityEngine.CreateAssetMenu(fileName = "HealTargetSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/HealTargetSaPostProcessor")]
    internal class HealTargetSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private int _heal = 5;
        [UnityEngine.SerializeField] private Ability _ability;
        [UnityEngine.SerializeField] private HealManager _healManager;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            if (context.ability != _ability || context.targetNode == null
                || !context.tacticMap.TryFindCharacterOnNode(context.targetNode, out CharacterInstance unit))
            {
                postProcess = null;
                return false;
            }

            postProcess = _healManager.HealFeedback(unit, _heal, _ability);
            return true;
        }
    }
}

/*
 * Supplies a special action context to a description popup when the description is of an ability
 * that has a special action in the ability table. Any other description, or an ability with no
 * table entry, returns false and leaves the context null.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Localization;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "SpecialActionOverrideAbilityPopup", menuName = "ValleLia/TacticMap/UI/SpecialActionOverrideAbilityPopup")]
    internal class SpecialActionOverrideAbilityPopup : DescriptionOverridePooler<SpecialActionUiContext, SpecialActionControllerUIItem, SpecialActionUIPooler>
    {
        [SerializeField] private AbilitySpecialActionsTable _table;
        
        protected override bool TryProcess(DescriptionPopup popup, Description description, out SpecialActionUiContext context)
        {
            context = null;
            
            if(description is Description<Ability> abilityDescription)
            {
                if (!_table.TryGetValue(abilityDescription.context, out var SA))
                    return false;
                
                // No owner is set, so the context subscribes only to the action's updates and
                // shows the action apart from any character.
                context = new SpecialActionUiContext { SA = SA, Owner = null };
                return true;
            }
            return false;
        }
    }
}

/*
 * Fills one tooltip line from an ability and, as a pooled element, blanks both texts again in
 * ResetElement.
 */
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// One line of an ability tooltip list: the ability's name and its type.
    /// </summary>
    [AddComponentMenu("ValleLia/Abilities/AbilityTooltipItemView")]
    public class AbilityTooltipItemView : MonoBehaviour, IPoolable
    {
        [SerializeField] private AbilityDescriptionsTable _descriptionsTable;
        [SerializeField] private RentetorText _displayName;
        [SerializeField] private RentetorText _type;

        public void SetAbility(Ability ability)
        {
            _displayName.SafeSetText(ability != null ? ability.DisplayName : null);
            // A null ability clears both texts; otherwise the type line shows the full form from
            // the descriptions table, not the short tag.
            _type.SafeSetText(ability != null ? _descriptionsTable.GetTypeDescription(ability).fullType : null);
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            _displayName.SafeSetText(null);
            _type.SafeSetText(null);
        }
    }
}

/*
 * Fills a prop's tooltip with the name, description and related abilities of an electric mine that
 * belongs to the player, and hides the text for any other prop. SetUp works in stages. Without a
 * player-owned ElectricMine it switches the text flag off and stops. Otherwise it writes the name,
 * then the description if a description target is assigned. If a smart-string key is also
 * configured, it passes the related abilities that the player party has to the description as a
 * localization variable.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class ElectricMineView : PropUiElement
    {
        /// <summary>
        /// Reused between SetUp calls. It is created lazily through Abilities and cleared before
        /// each fill, so it never carries abilities over from a previous prop.
        /// </summary>
        [NonSerialized] List<Ability> _abilities;
        [SerializeField] BoolTarget _showTextTarget;
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] LocalizedStringHandler _name;
        [SerializeField] LocalizeStringValueTarget _nameTarget;
        [SerializeField] LocalizedStringHandler _description;
        [SerializeField] LocalizeStringValueTarget _descriptionTarget;
        [SerializeField] List<Ability> _relatedAbilities;
        [SerializeField] LocalizeVariableDescription _relatedAbilitiesVariable;

        List<Ability> Abilities => _abilities ??= new List<Ability>();
        
        //----------------------------------------------------------------------------------------------------
        
        protected override void SetUp(Prop instance)
        {
            if (instance == null || !instance.TryGetModule<ElectricMine>(out var electricMine) || !electricMine.IsPlayerMine(_flow.TacticMap))
            {
                _showTextTarget.SafeSetValue(false);
                return;
            }

            _nameTarget.SafeSetValue(_name);
            _showTextTarget.SafeSetValue(true);

            if (_descriptionTarget.IsNull())
            {
                return;
            }

            _descriptionTarget.SafeSetValue(_description);

            string key = _relatedAbilitiesVariable.Safe().SmartKey;
            if (key.IsNullOrEmpty())
            {
                return;
            }

            List<Ability> abilities = Abilities;
            abilities.Clear();
            foreach (Ability ability in _relatedAbilities)
            {
                // Only abilities held by at least one party member are kept. If none match, the
                // variable is still set, holding an empty list.
                if (_flow.PlayerParty.AnyHasAbility(ability)) abilities.Add(ability);
            }

            _descriptionTarget.StringHandler.SetOrCreateVariable<List<Ability>, RelatedAbilitiesVariable>(key, abilities);
        }
        
        /// <inheritdoc />
        [Serializable]
        class RelatedAbilitiesVariable : UnityEngine.Localization.SmartFormat.PersistentVariables.Variable<List<Ability>> { }
    }
}

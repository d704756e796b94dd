/*
 * Lets the player pick one of the available special actions. The base selector keeps the choice in
 * the proxy reference asset, and this class also assigns it to the selected character.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class SpecialActionSelector : Selector<SpecialActionProxy, SpecialActionSelectorItem>
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private SpecialActionProxyReference _reference;
        [SerializeField] private SpecialActionProxyList _availableSpecialActions;
        [SerializeField] private SpecialActionProxySelectorItemPooler _pooler;

        protected override Values.ListValue<SpecialActionProxy> DataSource => _availableSpecialActions;
        protected override Tools.References.Reference<SpecialActionProxy> SelectedItem => _reference;
        protected override Tools.Pooler<SpecialActionSelectorItem> Pooler => _pooler;

        protected override void OnSelected(SpecialActionProxy item)
        {
            base.OnSelected(item);
            // Skipped when nothing is chosen, when no character reference asset is wired, or when
            // the reference holds no character.
            if (item.IsNotNull() && _selectedCharacter.IsNotNull() && _selectedCharacter.HasValue)
            {
                _selectedCharacter.Object?.SetSpecialAction(item, false);
            }
        }
        
        /// <summary>
        /// Serializable so that the item pool can be configured in the inspector.
        /// </summary>
        [Serializable] public class SpecialActionProxySelectorItemPooler : BehaviourPooler<SpecialActionSelectorItem>
        {
            public SpecialActionProxySelectorItemPooler(int count) : base(count)
            { }
        }
    }
}

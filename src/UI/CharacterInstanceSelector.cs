/*
 * Configures the generic Selector for character instances by supplying three inputs from the
 * inspector. These are the available character list as the data source, the reference that holds
 * the selected character, and a pooler of selector items. The selection behaviour itself comes
 * from the Selector base class.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/CharacterInstanceSelector")]
    public class CharacterInstanceSelector : Selector<CharacterInstance, CharacterInstanceSelectorItem>
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private CharacterInstanceReference _selectedCharacter      = null;
        [SerializeField] private CharacterInstanceList      _availableCharacters    = null;
        [SerializeField] private CharacterInstanceSelectorItemPooler _pooler        = null;

        #endregion
        
        // ==============================================================================================================
        #region Accessors

        protected override Values.ListValue<CharacterInstance> DataSource => _availableCharacters;
        protected override Reference<CharacterInstance>        SelectedItem => _selectedCharacter;
        protected override Pooler<CharacterInstanceSelectorItem> Pooler => _pooler;

        #endregion

        // ==============================================================================================================
        [System.Serializable]
        public class CharacterInstanceSelectorItemPooler : BehaviourPooler<CharacterInstanceSelectorItem>
        {
            /// <summary>
            /// A non-generic subclass of the item pooler that passes the count straight to the base
            /// constructor.
            /// </summary>
            public CharacterInstanceSelectorItemPooler(int count) : base(count)
            {}
        }
    }
}

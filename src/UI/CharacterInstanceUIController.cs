/*
 * Lists the available characters through the generic ListUIController. It supplies the character
 * list as the data source and a pooler of controller items; building and updating the rows comes
 * from the base class.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/CharacterInstanceUIController")]
    internal class CharacterInstanceUIController : ListUIController<CharacterInstance, CharacterInstanceUIControllerItem>
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private CharacterInstanceList _availableCharacters = null;
        [SerializeField] private CharacterInstanceUIControllerItemPooler _pooler = null;

        #endregion

        // ==============================================================================================================
        #region Accessors

        protected override Values.ListValue<CharacterInstance> DataSource => _availableCharacters;
        protected override Pooler<CharacterInstanceUIControllerItem> Pooler => _pooler;

        #endregion

        // ==============================================================================================================
        #region Internal

        [System.Serializable]
        protected class CharacterInstanceUIControllerItemPooler : BehaviourPooler<CharacterInstanceUIControllerItem>
        {
            /// <summary>
            /// Passes the count straight to the base pooler constructor.
            /// </summary>
            public CharacterInstanceUIControllerItemPooler(int count) : base(count)
            { }
        }

        #endregion
    }
}

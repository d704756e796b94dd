/*
 * Writes a unit's current and maximum health into a text through a format string with named
 * placeholders. The maximum is the health characteristic read without the vehicle, and a null unit
 * clears the text.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools.Localization;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class HealthTextView : CharacterInstanceUiElement
    {
        //constants
        #region Constants
        private const string HpId = "HP";
        private const string HpMaxId = "HPMax";
        #endregion

        //_variables
        #region Variables
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private string _format = "{HP}/{HPMax}";
        [SerializeField] private Characteristic _health;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            if (instance == null)
            {
                _text.text = null;
                return;
            }

            // The keys HP and HPMax fill the {HP} and {HPMax} placeholders of the default format;
            // a custom format must use the same names, and the pooled dictionary is released when
            // the block ends.
            using (var dic = Rentetor.Tools.PoolableDictionary<string, int>.Pool())
            {
                dic.Dictionary.Add(HpId, instance.HP);
                dic.Dictionary.Add(HpMaxId, instance.GetCharacterValueIgnoreVehicle(_health));

                _text.text = _format.LFormatSmart(dic.Dictionary);
            }
        }
        #endregion
    }
    // ************************************
}

/*
 * Reads one characteristic for a weapon, asking the owner when there is one and using the
 * instance's modified value otherwise. The number goes to an int target, a threshold test to a
 * bool target, and a formatted line to a text whose named placeholders are filled from a pooled
 * dictionary.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceCharacteristicValueView : WeaponInstanceUiElement
    {
        [SerializeField] private bool _linkWholeText = true;
        [SerializeField] private string _format = "{Characteristics} [{Value}]";
        [SerializeField] private IntTarget _valueTarget;

        [SerializeField] private Characteristic _characteristic;
        [SerializeField] private RentetorText _text;
        [SerializeField] private CharacteristicDescriptor _descriptor;
        [SerializeField] private int _testMinimalValue = 2;
        [SerializeField] private BoolTarget _testTarget;


        protected override void SetUp(WeaponInstance instance)
        {
            if (instance == null) return;

            CharacterInstance character = instance.Owner;
            var characteristic = character != null
                ? character.GetWeaponValue(_characteristic, instance)
                : instance.GetValueWithModifiers(_characteristic);

            _valueTarget.SafeSetValue(characteristic);
            // Example: with the default minimum 2, a value of 2 sets the test true and 1 sets it
            // false.
            _testTarget.SafeSetValue(characteristic >= _testMinimalValue);

            // The targets are set even with no text assigned; only the formatting is skipped.
            if (_text.IsNull()) return;

            using (PoolableDictionary<string, object> dic = PoolableDictionary<string, object>.Pool())
            {
                // These keys must match the placeholders in _format, so renaming one means
                // renaming both.
                dic.Dictionary.Add("Characteristics", _descriptor.Contextualize(_characteristic));
                dic.Dictionary.Add("Value", characteristic.ToCulture());
                string finalText = _format.LFormatSmart(dic.Dictionary);
                // With _linkWholeText the whole line becomes a link to the characteristic;
                // otherwise it is plain text.
                if (_linkWholeText)
                    _text.SafeSetLink(finalText, _characteristic);
                else
                    _text.SafeSetText(finalText);
            }
        }
    }
}

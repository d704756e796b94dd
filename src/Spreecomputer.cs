/*
 * While the spree status is on a unit, the unit carries the configured modifier set; it is removed
 * with the status. Any other status is ignored.
 */
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SpreeComputer", menuName = "ValleLia/Statuses/SpreeComputer")]
    internal class SpreeComputer : StatusComputer
    {
        [SerializeField] private Status _spree;
        [SerializeField] private Modifiers _modifiers;

        protected override void Add(CharacterInstance unit, Status status)
        {
            Process(unit, status, true);
        }

        protected override void Remove(CharacterInstance unit, Status status)
        {
            Process(unit, status, false);
        }

        private void Process(CharacterInstance unit, Status status, bool toggle)
        {
            if (status == _spree)
            {
                unit.AddModifiers(_modifiers, toggle);
            }
        }
    }
}

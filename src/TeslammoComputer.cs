/*
 * While the teslammo status is on a unit, the unit carries the configured modifier set, which is
 * removed with the status. Other statuses pass through unchanged.
 */
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "TeslammoComputer", menuName = "ValleLia/Statuses/TeslammoComputer")]
    internal class TeslammoComputer : StatusComputer
    {
        [SerializeField] private Status _teslammo;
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
            if (status == _teslammo)
            {
                unit.AddModifiers(_modifiers, toggle);
            }
        }
    }
}

/*
 * Pairs a unit with one of its weapons for context-based UI, identified by the unit's id and the
 * weapon's slot.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using Rentetor.Tools.GUI;


namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    public class WeaponInstanceContext : IContextualizable, IUniqueId, IUpdateable, IUpdateable<System.Action>
    {
        public CharacterInstance unit;
        public WeaponInstance weapon;

        /// <summary>
        /// Example: unit "u1" with a weapon in slot "main" gives "u1/main"; a null unit gives
        /// "/main".
        /// </summary>
        public string UniqueId => $"{unit?.UniqueId}/{weapon?.SlotId}";

        public string DisplayName => weapon?.DisplayName;

        /// <summary>
        /// Both arguments are ignored, so no callback is stored or called.
        /// </summary>
        public void RegisterUpdateCallback(System.Action callback, bool toggle)
        {
        }
    }
}

/*
 * Link resolver that turns a link made of a character unique id, a slash and a weapon slot id into
 * a weapon description. It scans every character of each assigned party and fills a pooled list
 * with that character's equipped weapons. It returns the descriptor's result for the first weapon
 * whose combined key equals the link. One context object is created lazily and reused, so each
 * successful lookup overwrites its unit and weapon.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.ValleLia.TacticMap.Weapons.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "WeaponInstanceLinkResolver", menuName = "ValleLia/TacticMap/Weapons/WeaponInstanceLinkResolver")]
    public class WeaponInstanceLinkResolver : LinkResolverModule
    {
        [SerializeField] private WeaponInstanceDescriptor _descriptor;
        [SerializeField] private CharacterParty[] _parties;

        private WeaponInstanceContext _context;

        private WeaponInstanceContext Context => _context ?? (_context = new WeaponInstanceContext());

        public override bool TryGetValue(string link, out Tools.Description result)
        {
            using (var scopedList = PoolableList<WeaponInstance>.Pool())
            {
                foreach (CharacterParty party in _parties)
                    foreach (CharacterInstance character in party.AllInstances)
                    {
                        scopedList.List.Clear();
                        character.FillWeapons(scopedList.List, EWeaponInstanceFilter.Equipped);

                        foreach (var weapon in scopedList.List)
                        {
                            // Example: a character with unique id A holding a weapon in slot 2
                            // matches the link "A/2".
                            if (character.UniqueId + "/" + weapon.SlotId == link)
                            {
                                scopedList.Free();

                                Context.unit = character;
                                Context.weapon = weapon;
                                bool res = _descriptor.TryGetDescription(Context, out Description<WeaponInstanceContext> description);
                                result = description;
                                return res;
                            }
                        }
                    }
            }

            // When no character has a matching equipped weapon, the result is a null description
            // and false.
            result = null;
            return false;
        }
    }
}

/*
 * Projectile launch data: weapon sheet, direction, world-space origin and target, flags for
 * applying damage and consuming ammo, the attacker's sheet and the attack context.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public struct SProjectile
    {
        public WeaponSheet sheet;
        public EDirection direction;
        public Vector3 origin;
        public Vector3 target;
        public bool applyDamage;
        public bool consumeAmmo;
        
        public CharacterSheet attacker;
        public AttackContext attack;
    }
}

/*
 * A character that a boss drives directly: it can hold boss weapons, keep a fixed direction that
 * it reports as its own, and have its HP set to 1.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    public class DummyCharacterInstance : CharacterInstance
    {
        private EDirection OverrideDirection { get; set; }
        /// <summary>
        /// Fixes HP at 1.
        /// </summary>
        public void SetHP()
        {
            HP = 1;
        }
        public void BossAddWeapon(WeaponInstance weapon)
        {
            this.AttackModule.BossAddWeapon(weapon);
        }

        /// <summary>
        /// Sets the node and an attack point of 10, then passes the character's own Abilities and
        /// Modifiers to the weapon setup.
        /// </summary>
        public void BossSetWeapon(WeaponInstance weapon, Node currentNode, Abilities.Abilities abilities = null, Modifiers modifiers = null)
        {
            this.SetNode(currentNode);
            this.AttackModule.SetAttackPoint(10);
            this.AttackModule.BossSetWeapon(weapon, this.Abilities, this.Modifiers);
        }

        public void BossSetDirection(EDirection direction)
        {
            this.OverrideDirection = direction;
        }

        /// <summary>
        /// None means no override, so the base direction is used.
        /// </summary>
        public override EDirection CurrentDirection
        {
            get
            {
                if (this.OverrideDirection == EDirection.None)
                {
                    return base.CurrentDirection;
                }
                return this.OverrideDirection;
            }
        }
    }
}

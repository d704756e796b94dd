/*
 * A destructible prop that fires only once. Run builds an attack from the prop's origin at the
 * neighbouring node in its facing direction, plays it, disposes it and then deactivates the prop.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using System.Collections;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class AeshiNeroCannon : Destructible, IInteractible
    {
        private TacticMapGraph _graph;

        public EDirection Direction { get; private set; }

        public override bool HasAoe => false;

        public AeshiNeroCannon(TacticMapGraph tacticMap, int healthPoints, System.Collections.Generic.List<UnityEngine.Sprite> hitAnim, System.Collections.Generic.List<UnityEngine.Sprite> deathAnim, int elevation, Damage.ApplyDamage applyDamage, ValleLia.Weapons.WeaponSheet weapon, AttackFactory attackFactory, AttackManager attackManager, AttackPostProcess postProcess, EDirection direction) 
            : base(healthPoints, hitAnim, deathAnim, elevation, applyDamage, weapon, attackFactory, attackManager, postProcess)
        {
            _graph = tacticMap;
            Direction = direction;
        }

        public IEnumerator Run(InteractibleContext context)
        {
            // The attack context is disposed as soon as the attack has played, before the prop is
            // deactivated.
            using (AttackContext aoeAttack = GetAttack(_graph))
            {
                yield return PerformAttack(aoeAttack);
            }

            DeactivateProp();
        }

        public override AttackContext GetAttack(TacticMapGraph tacticMap)
        {
            // This uses the graph stored at construction, not the tacticMap argument. The target
            // is the node next to Origin in Direction, and DummyUnit has weapon slot 0 equipped
            // first.
            Node target = _graph.Neighbour(Origin, Direction);
            DummyUnit.EquipWeapon(0);
            return _attackFactory.CreateAttack(_graph, DummyUnit, Origin, target);
        }
    }
}

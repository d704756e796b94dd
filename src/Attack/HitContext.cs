/*
 * Holds the targets and per-target damage of one hit, with its origin, direction and ammo flag. It
 * is pooled: lists handed in through AddTargets and AddDamages are owned afterwards and freed by
 * ResetElement.
 */
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Damage;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class HitContext : IPoolable
    {
        private TargetList _targets;
        private PoolableDictionary<Target, DamageContext> _damages;

        public EDirection Direction { get; set; } = EDirection.None;

        public bool ConsumeAmmo { get; set; } = true;

        public TargetList Targets
            => _targets;

        public System.Collections.Generic.Dictionary<Target, DamageContext> Damages
            => _damages?.Dictionary;

        public Node Origin { get; set; }

        internal void AddTargets(TargetList targets)
        {
            _targets = targets;
        }

        internal void AddDamages(PoolableDictionary<Target, DamageContext> damages)
        {
            _damages = damages;
        }

        internal void Remove(BossInstance boss)
        {
            // Walks backward so RemoveAt does not shift entries not yet visited, and drops each
            // matching target from both the list and the damage map.
            for (int i = Targets.Count - 1; i >= 0; i--)
            {
                var target = Targets[i];
                if (target.Matches(boss))
                {
                    Targets.RemoveAt(i);
                    Damages.Remove(target);
                }
            }
        }

        /// <summary>
        /// Same removal as for a boss, matching against another target.
        /// </summary>
        internal void Remove(Target t)
        {
            for (int i = Targets.Count - 1; i >= 0; i--)
            {
                var target = Targets[i];
                if (target.Matches(t))
                {
                    Targets.RemoveAt(i);
                    Damages.Remove(target);
                }
            }
        }

        /// <summary>
        /// Hands the attack to every damage context; null or empty damages end early.
        /// </summary>
        internal void SetAttack(AttackContext attack)
        {
            if (this.Damages.IsNullOrEmpty())
                return;

            foreach (var kvp in this.Damages)
            {
                kvp.Value.SetAttack(attack);
            }
        }

        #region IPoolable Implementation
        public void Prepare()
        {

        }

        /// <summary>
        /// Frees each DamageContext before its dictionary, then the target list, and restores the
        /// defaults so a reused instance starts like a new one.
        /// </summary>
        public void ResetElement()
        {
            if (_damages != null)
            {
                foreach (var d in _damages.Dictionary.Values)
                {
                    d.Free();
                }

                _damages.Free();
                _damages = null;
            }

            if (_targets != null)
            {
                _targets.Free();
                _targets = null;
            }

            this.Origin = null;
            this.Direction = EDirection.None;
            this.ConsumeAmmo = true;
        }
        #endregion
    }
}

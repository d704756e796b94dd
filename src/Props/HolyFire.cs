/*
 * Models a timed holy fire prop on the tactic map, backed by a HolyFireInstance whose dummy
 * character and weapon act as the attacker. Each attack builds an attack context over the prop's
 * own nodes and runs only when something is hit. Turns are counted against a duration so callers
 * can tell when the fire is spent, and Deactivate then fades and destroys the scene object before
 * deactivating the prop. HolyFireData snapshots the two turn counters, and Restore puts them back.
 */
using System.Collections;
using Rentetor.Extensions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;

namespace Rentetor.ValleLia.TacticMap.Props
{
    /// <summary>
    /// A serializable copy of a fire's duration and elapsed turns.
    /// </summary>
    [System.Serializable]
    public struct HolyFireData
    {
        public int durationInTurns;
        public int turnsCount;
        public HolyFireData(HolyFire flame)
        {
            durationInTurns = flame.DurationInTurns;
            turnsCount = flame.TurnsCount;
        }
    }
    public class HolyFire : PropModule, ITerrainAlteration, IFlame
    {
        public int DurationInTurns { get; private set; }
        public int TurnsCount { get; private set; }
        private HolyFireInstance _instance;

        internal HolyFire(HolyFireInstance instance, int duration)
        {
            _instance = instance;
            DurationInTurns = duration;
            TurnsCount = 0;
        }

        internal void Restore(HolyFireData data)
        {
            DurationInTurns = data.durationInTurns;
            TurnsCount = data.turnsCount;
        }

        public IEnumerator PerformAttack(TacticMapGraph graph, AttackFactory attackFactory, AttackManager attackManager,
                                         AttackPostProcess postProcess)
        {
            // The attack runs only when TryGetAttack reports at least one target, and it is
            // skipped entirely when there is no instance.
            if (TryGetAttack(graph, attackFactory, out AttackContext attack) && attack != null)
            {
                attack.SetDirection(EDirection.Neutral);
                // The attack runs first and the post-process second, each through its Safe
                // wrapper.
                yield return attackManager.SafeAttack(attack);
                yield return postProcess.SafePostProcess(attack);
            }
        }

        public int GetCharacteristicValue(Characteristic characteristic)
        {
            if (_instance.IsNull() || _instance.WeaponInstance.IsNull())
            {
                return 0;
            }

            return _instance.WeaponInstance.GetValue(characteristic);
        }

        public bool TryGetAttack(TacticMapGraph graph, AttackFactory attackFactory, out AttackContext attack)
        {
            if (_instance.IsNull())
            {
                attack = null;
                return false;
            }

            // The AoE override covers only the CreateAttack call, so the weapon targets the prop's
            // nodes from the origin and is reset right after.
            _instance.WeaponInstance.SetOverrideAoE(Nodes);
            attack = attackFactory.CreateAttack(graph, _instance.CharacterInstance, Origin, Origin);
            _instance.WeaponInstance.ResetOverrideAoE();
            // The attack is still returned when it hits nobody, and only the result says whether
            // to use it.
            return attack.CountTargetsHit() > 0;
        }

        public IEnumerator Reveal()
        {
            return _instance?.Reveal();
        }

        public bool Owns(AttackContext attack)
        {
            return attack != null && attack.Attacker.IsNotNull() && _instance.IsNotNull() &&
                   _instance.CharacterInstance.IsNotNull() && attack.Attacker == _instance.CharacterInstance;
        }

        public void ResetTurns()
        {
            TurnsCount = 0;
        }

        public bool IsTurnOver()
        {
            // With a duration of 3, three AddTurn(1) calls give 3 >= 3 and end the fire, while a
            // duration of 0 is over at once.
            return TurnsCount >= DurationInTurns;
        }

        public void AddTurn(int value)
        {
            TurnsCount += value;
        }

        public IEnumerator Deactivate(float duration)
        {
            // Without an instance nothing fades and the prop is not deactivated here.
            if (_instance == null)
            {
                yield break;
            }
            yield return _instance.Renderer.LerpAlpha(0f, duration);
            _instance.gameObject.SafeDestroy();
            _instance = null;
            _prop.Deactivate();
        }

        public override string ToString()
        {
            return $"Flame Turns {TurnsCount}/{DurationInTurns}";
        }

        protected override void Clear()
        {
            if (_instance.IsNotNull() && _instance.gameObject.IsNotNull())
            {
                _instance.DestroyGO();
            }
        }
    }
}

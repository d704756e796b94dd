/*
 * Models a burning prop that lasts a set number of turns and can attack whatever stands on its
 * nodes. AddTurn advances the turn counter, IsTurnOver compares it to DurationInTurns, and
 * ResetTurns restarts it. FlameData saves the duration, the count and the owner id, and Restore
 * writes them back. TryGetAttack builds the attack through the FlameInstance's character and
 * weapon. Deactivate fades and destroys that instance before deactivating the prop.
 */
using System;
using Rentetor.Extensions;
using Rentetor.ValleLia.TacticMap.Attack;
using System.Collections;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [Serializable]
    public struct FlameData
    {
        public int durationInTurns;
        public int turnsCount;
        public string ownerUniquedId;
        
        public FlameData(Flame flame)
        {
            durationInTurns = flame.DurationInTurns;
            turnsCount = flame.TurnsCount;
            ownerUniquedId = flame.Owner;
        }
    }

    /// <summary>
    /// This class is responsible for the Flame behaviour.
    /// </summary>
    public class Flame : PropModule, ITerrainAlteration, IFlame
    {
        private FlameInstance _instance;

        public int DurationInTurns { get; private set; }
        public int TurnsCount { get; private set; }

        public string Owner { get; private set; }

        public Flame(FlameInstance instance, int duration, string ownerUniqueId)
        {
            _instance = instance;
            DurationInTurns = duration;
            TurnsCount = 0;
            this.Owner = ownerUniqueId;
        }

        internal void Restore(TacticMapGraph graph, FlameData data)
        {
            DurationInTurns = data.durationInTurns;
            TurnsCount = data.turnsCount;
            Owner = data.ownerUniquedId;
        }

        /// <summary>
        /// Get the attack this flame can deal
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="attackFactory"></param>
        /// <param name="attack"></param>
        /// <returns>If flame has an attack</returns>
        public bool TryGetAttack(TacticMapGraph graph, AttackFactory attackFactory, out AttackContext attack)
        {
            if (_instance.IsNull())
            {
                attack = null;
                return false;
            }

            // The weapon's area is overridden with this prop's nodes so the attack covers exactly
            // the flame. The override is reset right after the attack is built.
            _instance.WeaponInstance.SetOverrideAoE(Nodes);
            attack = attackFactory.CreateAttack(graph, _instance.CharacterInstance, Origin, Origin);
            _instance.WeaponInstance.ResetOverrideAoE();

            // The attack is credited to the owner character only when its id is found on the
            // graph; otherwise SetOwner is not called.
            if(graph.TryGetCharacter(Owner, out CharacterInstance attacker))
            {
                attack.SetOwner(attacker);
            }    

            // Returns false when no target is hit, but attack still holds the created context in
            // that case.
            if (attack.CountTargetsHit() > 0)
                return true;

            return false;
        }

        public IEnumerator Reveal()
        {
            return _instance?.Reveal();
        }

        public void ResetTurns()
        {
            TurnsCount = 0;
        }

        public bool IsTurnOver()
        {
            // Example: with DurationInTurns 3, the turn is over once TurnsCount reaches 3, which
            // takes three AddTurn(1) calls.
            return TurnsCount >= DurationInTurns;
        }

        public void AddTurn(int value)
        {
            TurnsCount += value;
        }

        public IEnumerator Deactivate(float duration)
        {
            // A second call after the instance is gone does nothing.
            if (_instance == null)
                yield break;

            yield return _instance.Renderer.LerpAlpha(0, duration);
            _instance.gameObject.SafeDestroy();
            _instance = null;
            _prop.Deactivate();
        }

        public override string ToString() => $"Flame Turns {TurnsCount}/{DurationInTurns}";

        /// <summary>
        /// Indicates that this prop module has been deactivated.
        /// </summary>
        protected override void OnDeactivate()
        {
            Clear();
        }

        protected override void Clear()
        {
            if(_instance.IsNotNull() && _instance.gameObject.IsNotNull())
            {
                _instance.DestroyGO();
                _instance = null;
            }
        }
    }
}

/*
 * Tracks how many turns a nanites cloud prop has lasted and removes it once its duration is
 * reached, with save and restore through NanitesCloudData.
 */
using System.Collections;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{

    public class NanitesCloud : PropModule
    {
        public int DurationInTurns { get; private set; }
        public int TurnsCount { get; private set; }
        public NanitesCloudData Data => new NanitesCloudData { durationInTurns = DurationInTurns, turnsCount = TurnsCount };
        public NanitesCloudInstance Instance { get; set; } = null;

        public NanitesCloud(int duration)
        {
            DurationInTurns = duration;
            TurnsCount = 0;
        }

        /// <summary>
        /// Example: with a duration of 2, two AddTurn(1) calls make this true. A duration of 0
        /// counts as over at once.
        /// </summary>
        public bool IsTurnOver()
        {
            return TurnsCount >= DurationInTurns;
        }
        public void AddTurn(int value)
        {
            TurnsCount += value;
        }

        /// <summary>
        /// Plays the disappear animation when a view exists, then deactivates the prop. Before the
        /// duration is reached it does nothing.
        /// </summary>
        public IEnumerator TryDeactivate()
        {
            if (IsTurnOver())
            {
                if (Instance.IsNotNull())
                {
                    yield return Instance.Disappear();
                }
                DeactivateProp();
            }
        }
        /// <summary>
        /// Restore shows the view at once, so Instance must be set before it is called.
        /// </summary>
        public void Restore(NanitesCloudData data)
        {
            DurationInTurns = data.durationInTurns;
            TurnsCount = data.turnsCount;
            Instance.RevealImmediate();
        }

        protected override void Clear()
        {
            base.Clear();
            Instance.SafeDestroyGO();
        }

        public override string ToString()
        {
            return "Nanites Cloud";
        }
    }
}

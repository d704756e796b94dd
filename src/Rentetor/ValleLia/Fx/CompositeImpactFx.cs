using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// The impact of an area attack made of one effect per cell: for the weapons it lists, one
    /// effect on the pivot and another on every other cell of the area, all played together.
    /// </summary>
    [Serializable]
    public class CompositeImpactFx
    {
        [Serializable]
        private class Entry
        {
            public WeaponSheet weapon;
            public FxHandle pivotFx;
            public FxHandle areaFx;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// Ends when every cell's effect has ended; at once for a weapon with no entry.
        /// </summary>
        public IEnumerator Play(WeaponSheet weapon, Node pivot, List<Node> nodes, string sortingLayer, int sortingOrder)
        {
            Entry entry = weapon == null ? null : _entries.Find(e => e.weapon == weapon);
            if (entry == null || nodes == null)
            {
                yield break;
            }

            using (PoolableList<FxConfig>.Pool(out var configs))
            {
                foreach (Node node in nodes)
                {
                    FxHandle handle = node == pivot ? entry.pivotFx : entry.areaFx;
                    if (handle != null && handle.IsValid)
                    {
                        configs.Add(handle.Get(node.ElevatedPosition, false, sortingOrder, sortingLayer));
                    }
                }

                yield return FxPlayer.PlayParallel(configs);

                foreach (FxConfig config in configs)
                {
                    config.Dispose();
                }
            }
        }
    }
}

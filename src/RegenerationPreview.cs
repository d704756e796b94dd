/*
 * Adds a preview of the healing from a regeneration special action on top of the usual sub-graph
 * drawing. Each fetch asks the post-processor for the heals the current context would produce and
 * has the heal manager prepare them. Clearing cleans every prepared heal and empties the kept
 * list.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.SpecialActions;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class RegenerationPreview : SubGraphPainter
    {
        [SerializeField]
        private RegenerationSaPostProcessor _regeneration;

        [SerializeField]
        private SpecialActionContextReference _context;

        [SerializeField]
        private HealManager _healManager;

        private List<HealContext> Heals { get; set; } = new List<HealContext>(10);

        internal override void FetchAndDraw()
        {
            base.FetchAndDraw();

            // Outside a special action only the base drawing happens, and no heals are prepared.
            if (Context.isSpecialAction is false)
            {
                return;
            }

            using (_regeneration.PoolHeals(_context.Object, out List<HealContext> healCollection))
            {
                // Heals lasts past the pooled collection, which lets OnClear clean each heal after
                // the using block has returned the pool.
                Heals.Synchronize(healCollection);

                foreach (HealContext heal in Heals)
                {
                    _healManager.PrepareHeal(heal);
                }
            }
        }

        protected override bool NeedsRedraw(Node target)
        {
            return true;
        }

        protected override void OnClear()
        {
            base.OnClear();
            foreach (HealContext heal in Heals)
            {
                _healManager.CleanHeal(heal);
            }
            Heals.FreeAndClear();
        }


    }
}

/*
 * Prop module that tracks turns since spawn and a knocking state in IncubatorData. It loops knock
 * sprites while knocking and plays an opening animation before the prop switches to its fallback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class Incubator : PropModule
    {
        private List<Sprite> KnockIdle { get; set; }
        private List<Sprite> Open { get; set; }
        private IncubatorData _data;

        public IncubatorData Data => _data;

        public Incubator(List<Sprite> knockIdle, List<Sprite> open)
        {
            // Copies the lists so that later changes to the caller's lists do not reach this
            // module.
            KnockIdle = new List<Sprite>(knockIdle);
            Open = new List<Sprite>(open);
        }

        public void Increment()
        {
            _data.turnsSinceSpawn++;
        }

        public void Knock()
        {
            _data.knocking = true;
            Prop.PlayLoop(KnockIdle);
        }

        public IEnumerator OpenAnim()
        {
            yield return Prop.PlayAnim(Open, false);
            Prop.ReplaceWithFallback();
        }

        public void Restore(IncubatorData data)
        {
            _data = data;
            if (_data.knocking)
            {
                Knock();
            }
        }

        internal override void AfterHit()
        {
            // Restarts the knock loop after a hit, but only while knocking.
            if (_data.knocking)
            {
                Knock();
            }
        }
    }
}

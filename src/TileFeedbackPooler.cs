/*
 * Serializable pool of TileFeedback elements, created with the initial count passed on to the base
 * pooler.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    [System.Serializable]
    internal class TileFeedbackPooler : Tools.BehaviourPooler<TileFeedback>
    {
        //=====Methods=====
        internal TileFeedbackPooler(int count) : base(count) { }
    }
}

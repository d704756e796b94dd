/*
 * Abstract transition view whose coroutine Run takes a unit, a prisoner and an animation flag for
 * derived classes to play out.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public abstract class BasePerformRescuePrisoner : TransitionView
    {
        public abstract IEnumerator Run(CharacterInstance unit, PrisonerInstance prisoner, bool unitAnims);
    }
}

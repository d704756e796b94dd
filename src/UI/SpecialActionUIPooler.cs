/*
 * Serializable pool of controller items for special action contexts; the ability popup uses it to
 * show its context.
 */
using System;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.GUI;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [Serializable]
    internal class SpecialActionUIPooler : BehaviourPooler<SpecialActionControllerUIItem>
    {
        public SpecialActionUIPooler(int initialCount) : base(initialCount)
        { }
    }
}

/*
 * Serializable reference to a list of special action contexts, backed by a context list asset; the
 * constructor passes an initial list to the base.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [Serializable]
    public class SpecialActionUiContextListValueRef : ValueReference<List<SpecialActionUiContext>, SpecialActionUiContextList>
    {
        public SpecialActionUiContextListValueRef(List<SpecialActionUiContext> value) : base(value)
        {
        }
    }
}

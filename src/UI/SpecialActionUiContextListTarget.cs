/*
 * Components that receive a list of special action contexts from a value reference and pass it on.
 * The generic form hands the list to an IListController through SetItems.
 */
using System.Collections.Generic;
using Rentetor.Tools.GUI;
using Rentetor.Tools.PropertyDriver;
using UnityEngine;
using UnityEngine.EventSystems;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class SpecialActionUiContextListTarget : ValueListTarget<SpecialActionUiContext, SpecialActionUiContextList, SpecialActionUiContextListValueRef>
    {
        /// <summary>
        /// These targets are not updated in edit mode.
        /// </summary>
        protected override bool ExecuteInEditor => false;
    }

    public class SpecialActionUiContextListTarget<T> : SpecialActionUiContextListTarget where T : IListController<SpecialActionUiContext> 
    { 
        [SerializeField] private T _controller;

        protected override void UpdateTarget(List<SpecialActionUiContext> value)
        {
            _controller?.SetItems(value);
        }
    }
}

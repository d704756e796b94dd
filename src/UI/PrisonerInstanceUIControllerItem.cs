/*
 * List row type for the prisoner controller, binding each prisoner to a prisoner UI through a
 * generic reference.
 */
using Rentetor.Tools.References;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/PrisonerInstanceUIControllerItem")]
    internal class PrisonerInstanceUIControllerItem : UIControllerItem<PrisonerInstance, Reference<PrisonerInstance>, PrisonerInstanceUiElement, PrisonerInstanceUI>
    {
    }
}

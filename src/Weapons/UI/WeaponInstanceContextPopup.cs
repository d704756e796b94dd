/*
 * Generic GUI wiring that lets description popups display a weapon instance context. A controller
 * item and its pooler bind the context to its UI, and the popup override pools those items. The
 * override accepts a description only when it is typed for WeaponInstanceContext, and it passes
 * that description's context on.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    /// <summary>
    /// All behaviour comes from the generic base, closed over the context, its reference and the UI
    /// types declared below.
    /// </summary>
    internal class WeaponInstanceContextControllerUIItem : UIControllerItem<WeaponInstanceContext, WeaponInstanceContextReference, WeaponInstanceContextUiElement, WeaponInstanceContextUi>
    {

    }

    [System.Serializable]
    internal class WeaponInstanceContextUIPooler : BehaviourPooler<WeaponInstanceContextControllerUIItem>
    {
        public WeaponInstanceContextUIPooler(int initialCount) : base(initialCount) {}
    }

    [CreateAssetMenu(fileName = "WeaponInstanceContextOverridePopup", menuName = "ValleLia/TacticMap/UI/WeaponInstanceContextOverridePopup")]
    internal class WeaponInstanceContextOverridePopup : DescriptionOverridePooler<WeaponInstanceContext, WeaponInstanceContextControllerUIItem, WeaponInstanceContextUIPooler>
    {
        /// <summary>
        /// Any other description type yields false and a null context.
        /// </summary>
        protected override bool TryProcess(DescriptionPopup popup, Description description, out WeaponInstanceContext context)
        {
            context = null;

            if (!(description is Description<WeaponInstanceContext> weaponInstanceContextDescription))
                return false;

            context = weaponInstanceContextDescription.context;
            return true;
        }
    }

    internal class WeaponInstanceContextUi : SelectableUI<WeaponInstanceContext, WeaponInstanceContextReference, WeaponInstanceContextUiElement>
    { }

    internal abstract class WeaponInstanceContextUiElement : SelectableUiElement<WeaponInstanceContext> {}
}

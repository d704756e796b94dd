/*
 * Asset for one status type, identified by its asset name and carrying a localized description.
 * The name up to the first dot serves as both ToString and the display name. The status has no
 * sprite, and registering an update callback does nothing.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Localization;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "Status", menuName = "ValleLia/Statuses/Status")]
    public class Status : RentetorScriptableObject, ISelectable, IUpdateable, IUpdateable<System.Action>, IContextualizable, IUniqueId
    {
        [SerializeField] private LocalizedStringHandler _description;
        public string UniqueId => name;
        public string Description => _description.GetLocalizedString(false);
        public LocalizedStringHandler LocalizedDescription => _description;
        
        /// <summary>
        /// Example: an asset named "Burn.Strong" shows as "Burn"; a name with no dot is returned
        /// whole.
        /// </summary>
        public override string ToString() => name.Split('.')[0];

        public Sprite Sprite => null;
        public string DisplayName => ToString();

        public void RegisterUpdateCallback(System.Action callback, bool toggle)
        {
        }
    }
}

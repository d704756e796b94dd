/*
 * Shows the localized text registered for a prop's tile and sets a flag saying whether there is
 * any.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropTextView : PropUiElement
    {
        [SerializeField]
        private TileTextTable _table;
        [SerializeField]
        private BoolTarget _hasText;
        [SerializeField]
        private LocalizeStringValueTarget _text;

        protected override void SetUp(Prop instance)
        {
            LocalizedStringHandler text = null;
            // Short-circuit order matters: the table is queried only for an active prop with a
            // tile, and an empty localized string counts as no text.
            bool success = instance != null && instance.Tile != null && instance.Active && _table.TryGetValue(instance.Tile, out text) && !text.IsEmpty;
            _text.SafeSetValueIfChange(text);
            _hasText.SafeSetValue(success);
        }
    }
}

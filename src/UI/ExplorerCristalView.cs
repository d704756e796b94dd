/*
 * Shows the explorer cristal that a character owns. SetUp searches the tactic map's
 * ExplorerCristal prop modules for one whose Owner is the instance and fades the group in or out
 * on the result. When one is found, it copies the prop tile's sprite and color into the icon.
 */
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class ExplorerCristalView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CanvasFade _fade;
        [SerializeField] private Image _icon;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            bool has = TryGetCristal(instance, out ExplorerCristal cristal);
            // When nothing is found, the icon keeps its previous sprite and only the fade hides
            // it.
            _fade.Fade(has);
            if (has)
            {
                _icon.sprite = cristal.PropTile.sprite;
                // Alpha is forced to 1 so the icon is fully opaque whatever alpha the tile color
                // has; the fade group handles visibility.
                _icon.color = cristal.PropTile.color.SetAlpha(1f);
            }
        }

        private bool TryGetCristal(CharacterInstance instance, out ExplorerCristal ownedCristal)
        {
            if (instance == null)
            {
                ownedCristal = null;
                return false;
            }

            // The using block disposes the pooled module list even on the early return from inside
            // the loop. The first cristal whose Owner is the instance wins.
            using (var cristals = _flow.TacticMap.PoolPropModules<ExplorerCristal>())
            {
                foreach (var cristal in cristals.List)
                {
                    if (cristal.Owner == instance)
                    {
                        ownedCristal = cristal;
                        return true;
                    }
                }
            }
            ownedCristal = null;
            return false;
        }
        #endregion
    }
    // ************************************
}

/*
 * Decides after each targeting pass whether the hovered area needs a see-through effect, and feeds
 * the visibility data. The effect is needed when depth sorting hides the hovered node, when
 * another hovered node sits higher than it, or when a node of interest is hidden. Unit and cell
 * positions for the reveal come from the selected unit, hidden nodes of interest and the hovered
 * node. A click or Hide turns the effect off and disables the see-through cells.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Rendering;
using UnityEngine;
using Values;
using Rentetor.Tools;
using static Rentetor.Tools.ListExtensions;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class SeeThrough : NodeSelectorModule
    {
        #region Static readonly

        #endregion
        
        #region Serialized fields

        [SerializeField] private GameObject _seeThrough;
        [SerializeField] private DepthSorting _depthSorting;
        [SerializeField] private CharacterVisibilityData _visibilityData;
        [SerializeField] private NodeListValue _nodesOfInterest;

        #endregion

        #region Constructor

        #endregion
        
        #region Fields

        /// <summary>
        /// Depth of the character on the hovered node while the effect is active. It is cleared
        /// when the effect is not needed or the depth changes.
        /// </summary>
        private CharacterDepth _prevDepth;

        #endregion

        #region Properties

        #endregion
        
        #region Methods

        public override void AfterTarget(NodeSelectorContext context)
        {
            HideProps(context);
        }

        public override void Click(Node node)
        {
            ClearAll();
        }

        public override void Hide()
        {
            ClearAll();
        }

        private void HideProps(NodeSelectorContext context)
        {
            // The nodes of interest are copied into a pooled list without nulls or duplicates.
            // HasHiddenNodeOfInterest later removes entries from this copy, and the shared value
            // is left untouched.
            using (PoolableList<Node>.Pool(out var nodesOfInterest))
            {
                nodesOfInterest.AddRangeNotNullNoDuplicate(_nodesOfInterest.GetValue);

                var needSeeThrough = NeedsSeeThrough(context, nodesOfInterest);

                if (!needSeeThrough)
                {
                    ClearPrevDepth();
                }
                else if (context.hovered != null)
                {
                    SetupDepth(context);
                    SetCaptureGrabber(context);
                }

                _seeThrough.SafeSetActive(needSeeThrough);
                SetVisibilityData(context, nodesOfInterest, needSeeThrough);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first true. Example: with the hovered node at
        /// elevation 1 and another hovered node at elevation 3, the second check returns true even
        /// when the hovered node itself is visible.
        /// </summary>
        private bool NeedsSeeThrough(NodeSelectorContext context, List<Node> nodesOfInterest)
        {
            var needSeeThrough = false;

            var hovered = context.hovered;

            if (!needSeeThrough && hovered != null)
            {
                needSeeThrough = _depthSorting.GetVisibility(hovered) == EVisibilityState.Hidden;
            }
            
            if (!needSeeThrough && hovered != null)
            {
                foreach (var node in context.hoveredNodes)
                {
                    if (node != hovered && node.Elevation() > hovered.Elevation())
                    {
                        needSeeThrough = true;
                        break;
                    }
                }
            }

            if (!needSeeThrough)
            {
                foreach (var node in nodesOfInterest)
                {
                    if (_depthSorting.GetVisibility(node) == EVisibilityState.Hidden)
                    {
                        needSeeThrough = true;
                        break;
                    }
                }
            }
            
            return needSeeThrough;
        }

        /// <summary>
        /// The stored depth changes only when the hovered node holds a character with a different
        /// depth. A hovered node with no character clears it.
        /// </summary>
        private void SetupDepth(NodeSelectorContext context)
        {
            CharacterDepth depth = null;
            
            if (context.graph.TryFindCharacterOnNode(context.hovered, out var characterOnNode))
            {
                depth = characterOnNode?.View?.Depth;
            }
            
            if (_prevDepth != depth)
            {
                ClearPrevDepth();

                if (depth.IsNotNull())
                {
                    _prevDepth = depth;
                }
            }
        }

        private void ClearPrevDepth()
        {
            if (_prevDepth.IsNotNull())
            {
                _prevDepth = null;
            }
        }
        
        /// <summary>
        /// Picks, among the hovered nodes other than the hovered one, the node with the highest
        /// elevation. On a tie the first one found is kept.
        /// </summary>
        private void SetCaptureGrabber(NodeSelectorContext context)
        {
            Node grabber = null;
            
            foreach (var node in context.hoveredNodes)
            {
                if (node != context.hovered)
                {
                    if (grabber == null || node.Elevation() > grabber.Elevation())
                    {
                        grabber = node;
                    }
                }
            }
        }
        
        private void ClearAll()
        {
            ClearPrevDepth();
            _seeThrough.SafeSetActive(false);
            _visibilityData.DisableSeeTroughCells();
        }

        /// <summary>
        /// HasHiddenNodeOfInterest runs first and shrinks nodesOfInterest to its hidden entries, so
        /// GetUnits and GetCells below only see hidden nodes of interest. When nothing is hidden
        /// and no see-through is needed, the cells are disabled instead.
        /// </summary>
        private void SetVisibilityData(NodeSelectorContext context, List<Node> nodesOfInterest, bool needSeeThrough)
        {
            var selectedUnitIsHidden = false;
            var someNodesOfInterestAreHidden = HasHiddenNodeOfInterest(context, nodesOfInterest);
            
            if (context.selectedUnit.IsNotNull())
            {
                selectedUnitIsHidden = _depthSorting.GetVisibility(context.selectedUnit.CurrentNode) == EVisibilityState.Hidden;
            }

            if (!selectedUnitIsHidden && !needSeeThrough && !someNodesOfInterestAreHidden)
            {
                _visibilityData.DisableSeeTroughCells();
                return;
            }
            
            var units = GetUnits(context, nodesOfInterest, needSeeThrough, selectedUnitIsHidden);
            var cells = GetCells(context, nodesOfInterest, needSeeThrough, selectedUnitIsHidden, someNodesOfInterestAreHidden);
            
            _visibilityData.RevealSeeTroughCells(units, cells);
        }

        private bool HasHiddenNodeOfInterest(NodeSelectorContext context, List<Node> nodesOfInterest)
        {
            if (nodesOfInterest.IsNullOrEmpty())
                return false;

            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (var i = nodesOfInterest.Count - 1; i >= 0; i--)
            {
                var node = nodesOfInterest[i];
                
                if (_depthSorting.GetVisibility(node) != EVisibilityState.Hidden)
                {
                    nodesOfInterest.RemoveAt(i);
                }
            }

            return nodesOfInterest.Count > 0;
        }

        /// <summary>
        /// Collects the selected unit when it is hidden, characters on hidden nodes of interest,
        /// and the character on the hovered node when see-through is needed. Each entry becomes the
        /// coordinates of that character's current node.
        /// </summary>
        private Vector3[] GetUnits(NodeSelectorContext context, List<Node> nodesOfInterest, bool needSeeThrough, bool unitIsHidden)
        {
            using (PoolableList<CharacterInstance>.Pool(out var characters))
            {
                if (unitIsHidden)
                {
                    characters.Add(context.selectedUnit);
                }

                foreach (var node in nodesOfInterest)
                {
                    if (context.graph.TryFindCharacterOnNode(node, out var characterOnNode))
                    {
                        characters.AddNotNullNoDuplicate(characterOnNode);
                    }
                }
                
                if (needSeeThrough && context.hovered != null)
                {
                    if (context.graph.TryFindCharacterOnNode(context.hovered, out var characterOnNode))
                    {
                        characters.AddNotNullNoDuplicate(characterOnNode);
                    }
                }

                var units = new Vector3[characters.Count];

                for (int i = 0, l = characters.Count; i < l; i++)
                {
                    var node = characters[i].CurrentNode;
                    units[i] = GetCoords(node);
                }

                return units;
            }
        }

        /// <summary>
        /// Hidden nodes of interest take priority over the hovered cell. When only the selected
        /// unit is hidden, no cells are built and null is passed on.
        /// </summary>
        private Vector3[] GetCells(NodeSelectorContext context, List<Node> nodesOfInterest, bool needSeeThrough, bool unitIsHidden, bool interest)
        {
            Vector3[] cells = null;

            if (interest)
            {
                cells = nodesOfInterest.ConvertAll(n => GetCoords(n)).ToArray();
            }
            else if (needSeeThrough)
            {
                cells = new Vector3[1];
                cells[0] = GetCoords(context.hovered);
            }

            return cells;
        }

        /// <summary>
        /// Keeps x and y of the elevated position and puts the node's elevation in z. For example,
        /// position (4, 2.5, 0) at elevation 2 gives (4, 2.5, 2).
        /// </summary>
        private Vector3 GetCoords(Node node)
        {
            return node.ElevatedPosition.SetZ(node.Elevation());
        }

        #endregion
    }
}

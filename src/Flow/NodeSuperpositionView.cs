/*
 * Plays stacked marker animations when several nodes are hovered at once, one animation player per
 * slot. SetUp clears every player for fewer than two hovered nodes. Otherwise it walks the hovered
 * nodes in reversed order and gives each slot a clip named from its colour, letter and direction.
 * Table must be assigned before SetUp runs with two or more nodes, because PlayAnim reads clips
 * from it.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class NodeSuperpositionView : MonoBehaviour
    {
        #region Static readonly

        #endregion
        
        #region Serialized fields

        [SerializeField] private List<CharacterAnimPlayer> _players;

        #endregion

        #region Constructor

        #endregion
        
        #region Fields

        #endregion

        #region Properties

        public CharacterAnimationsTable Table { get; set; }

        #endregion
        
        #region Methods

        public void SetUp(NodeSelectorContext context, Node previous)
        {
            if (context.hoveredNodes.Count < 2)
            {
                Clear();
                return;
            }

            using (context.hoveredNodes.Pool(out var nodes))
            {
                // Slot indexes, and the current and previous indexes in PlayAnim, all refer to
                // this reversed order.
                nodes.Reverse();

                for (int i = 0; i < _players.Count; i++)
                {
                    // Players beyond the number of hovered nodes are cleared, so no leftover
                    // animation stays on an unused slot.
                    if (i >= nodes.Count)
                    {
                        Clear(_players[i]);
                    }
                    else
                    {
                        PlayAnim(context.hovered, previous, nodes, i);
                    }
                }    
            }
        }
        
        private void Clear()
        {
            foreach (var player in _players)
            {
                Clear(player);
            }
        }

        private void Clear(CharacterAnimPlayer player)
        {
            player.ClearAll();
            player.StopTick();
        }

        /// <summary>
        /// Builds clip names as "superposition" + colour + letter + "_" + direction, plus a
        /// matching "_idle" clip. Example: i = 1 holding the hovered node, currentIndex 1,
        /// previousIndex 0 gives "superpositionGreenB_Down" and "superpositionGreenB_idle". The
        /// first oriented animation of each clip is used.
        /// </summary>
        private void PlayAnim(Node hovered, Node previous, List<Node> hoveredNodes, int i)
        {
            var currentIndex = hoveredNodes.IndexOf(hovered);
            var previousIndex = hoveredNodes.IndexOf(previous);

            var color = i == currentIndex ? "Green" : "Beige";
            var letter = GetLetter(i);

            var prefix = $"superposition{color}{letter}_";

            var direction = GetDirection(i, currentIndex, previousIndex);
            
            var anim = prefix + direction;
            var animIdle = prefix + "idle";

            var msAnim = Table.GetAnim(anim)?.OrientedAnims.SafeGet(0);
            var msAnimIdle = Table.GetAnim(animIdle)?.OrientedAnims.SafeGet(0);
            
            var player = _players[i];
            
            // The tick is restarted and the idle loop set before the one-shot clip, so every
            // refresh starts the slot from a clean state.
            player.StopTick();
            player.InitTick();
            player.Loop(msAnimIdle, false);
            player.PlayOnce(msAnim, false);
        }
        
        /// <summary>
        /// Slots past index 1 all share the letter "C".
        /// </summary>
        private string GetLetter(int i)
        {
            switch (i)
            {
                case 0:
                    return "A";
                case 1:
                    return "B";
                default:
                    return "C";
            }    
        }

        /// <summary>
        /// Slot 0 always points down and slots 2 and up always point up. Only slot 1 depends on
        /// order: Down when the hovered node comes after the previous one in the list, otherwise
        /// Up. When previous is absent its index is -1, so a listed hovered node gives Down.
        /// </summary>
        private string GetDirection(int i, int currentIndex, int previousIndex)
        {
            if (i == 0)
                return "Down";
            
            if (i >= 2)
                return "Up";
            
            if (currentIndex > previousIndex)
                return "Down";

            return "Up";
        }
        
        #endregion
    }
}

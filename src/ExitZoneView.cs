/*
 * Draws the map's exit zone and, on each node with a positive exit timer, a sprite of the timer's
 * first digit, rotated and tinted by the serialized settings.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    internal class ExitZoneView : NodeRangeView
    {
        [SerializeField] private SpriteFont _font;
        [SerializeField] private Vector3 _timerSignRotation = new Vector3(45 , 0 , -45);
        [SerializeField] private Color _timerSignColor = Color.white;

        public override PoolableList<Node> PoolRange(out List<Node> range)
        {
            // The caller disposes the returned pooled list, and range is its content.
            var output = PoolableList<Node>.Pool(out range);

            /// syncro avec le range flow
            range.Synchronize(_flow.TilemapGraph.Graph.ExitZone);

            return output;
        }

        protected override void OnDraw(Node node , NeighborsCache cache)
        {
            if ( !_flow.HasExitTimer(node , out int timer) || timer <= 0 ) return;

            // Only the first character is drawn; for example, a timer of 12 shows '1'.
            Sprite sprite = _font.GetSprite(timer.ToString()[0]);
            Draw(node , sprite , false , false , _timerSignColor , _timerSignRotation , (Material)null);
        }
    }
}

/*
 * Shows the visual side of prop destruction: it tints the blast area with a fading colour and
 * spawns an explosion effect, both driven by static events on Destructible. It subscribes in Awake
 * and unsubscribes in OnDestroy, and never asks for a redraw by itself, so its tiles change only
 * when the destruction callback fires.
 */
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(DestructiblesView))]
    internal class DestructiblesView : SubGraphPainter
    {
        [SerializeField] private Color _aoeColor = Color.red;
        [SerializeField] private FxHandle _explosion;
        
        private System.Action<List<Node>, float> _destructibleFx;
        private System.Action<List<Node>, float> DestructibleFx => _destructibleFx ??= OnDestructionCalled;
        
        private System.Action<Vector3> _onFxAction;
        private System.Action<Vector3> OnFxAction => _onFxAction ??= OnFx;

        private void Awake() => Register(true);

        private void OnDestroy() => Register(false);

        private void Register(bool toggle)
        {
            Destructible.ListenDestructionFx(DestructibleFx, toggle);
            Destructible.ListenFx(OnFxAction, toggle);
        }
        
        protected override bool NeedsRedraw(Node target) => false;

        private void OnDestructionCalled(List<Node> aoeNodes, float lerp)
        {
            Clear();

            // Fades from transparent black to _aoeColor; with the default red and lerp 0.5 the
            // tint is (0.5, 0, 0, 0.5). Unity clamps lerp to 0..1.
            Color color = Color.Lerp(new Color(0, 0, 0, 0), _aoeColor, lerp);
            foreach (Node node in aoeNodes)
                Draw(node, color);
        }

        private void OnFx(Vector3 barycentre)
        {
            CoroutineHelper.StartCoroutine(FxPlayer.Play(_explosion.Get(barycentre)));
        }
    }
}

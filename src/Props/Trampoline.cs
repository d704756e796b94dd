/*
 * A catapult with limited uses, whose remaining count is shown on a linked TrampolineInstance.
 * After each jump, AfterRun counts a use and destroys the trampoline when the count reaches the
 * maximum. Revert undoes one use and puts a deactivated trampoline back on the graph. SetInstance
 * must be called before any method that touches the instance.
 */
using Rentetor.ValleLia.Pathfinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class Trampoline : Catapult, IPropAnimPlayer
    {
        private TrampolineInstance _instance;
        private TrampolineData _data;

        public TrampolineData Data => _data;
        public TrampolineInstance Instance => _instance;

        public Trampoline(CatapultConfig config, UnityEngine.Vector2Int range, bool checkAltitude, Values.CurveValue curveAnim, PathPostProcess postProcess)
            : base(config, range, checkAltitude, curveAnim, postProcess)
        {
        }

        public void SetMaxUses(int maxUses)
        {
            // Changing the maximum refreshes the display at once, which needs the instance to be
            // set already.
            _data.maxUses = maxUses;
            SetUses();
        }

        public void Restore(TrampolineData data)
        {
            _data = data;
            SetUses();
            _instance.RevealImmediate();
        }

        public void SetInstance(TrampolineInstance instance)
        {
            _instance = instance;
        }

        public void Hide()
        {
            _instance.Hide();
        }

        /// <summary>
        /// This does nothing when no use has been counted. Example: with usesCount 3 it drops to 2,
        /// and an inactive prop is re-added and shown.
        /// </summary>
        public void Revert(TacticMapGraph graph)
        {
            if(_data.usesCount <= 0)
            {
                return;
            }
            _data.usesCount--;
            SetUses();

            if(!_prop.Active)
            {
                graph.AddProp(_prop);
                _instance.RevealImmediate();
            }
        }

        public IEnumerator Reveal()
        {
            return _instance.Reveal();
        }

        public IEnumerator Destroy()
        {
            yield return _instance.Destroy();
            DeactivateProp();
        }

        public IEnumerator PlayAnim(List<Sprite> sprites) => _instance.PlayAnim(sprites);
        public override string ToString() => "Trampoline";

        protected override IEnumerator AfterRun(PathContext path)
        {
            // Example: with maxUses 3 and usesCount 2, the count becomes 3 and meets the maximum,
            // so the trampoline is destroyed instead of showing 0.
            _data.usesCount++;
            if(_data.usesCount >= _data.maxUses)
            {
                yield return Destroy();
            }
            else
            {
                SetUses();
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            _instance.Hide();
        }

        protected override void Clear()
        {
            base.Clear();
            _instance.SafeDestroyGO();
        }

        /// <summary>
        /// The displayed value is remaining uses, maxUses minus usesCount.
        /// </summary>
        private void SetUses() => _instance.SetUses(_data.maxUses - _data.usesCount);
    }
}

/*
 * A quicksand effect that also owns a goo scene object, which it destroys after the base behaviour
 * runs whenever the effect is deactivated or cleared.
 */
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class Goo : Quicksand
    {
        private GooInstance _instance;
        public Goo(WeightModifier weightModifier, int duration, GooInstance instance) : base(weightModifier, duration)
        {
            _instance = instance;
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Checks both the instance and its GameObject, so an unset or destroyed instance is
            // skipped.
            if (_instance.IsNotNull() && _instance.gameObject.IsNotNull())
            {
                _instance.DestroyGO();
            }
        }

        protected override void Clear()
        {
            base.Clear();
            if (_instance.IsNotNull() && _instance.gameObject.IsNotNull())
            {
                _instance.DestroyGO();
            }
        }
    }
}

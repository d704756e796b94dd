/*
 * Scriptable reference to a single prop; CallUpdateCallback passes a prop update on to the
 * reference's change listeners.
 */
using Rentetor.Tools;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "PropReference", menuName = "ValleLia/TacticMap/Props/PropReference")]
    public class PropReference : Reference<Prop>
    {
        public override void SetObject(Prop obj)
        {
            base.SetObject(obj);
        }

        public void CallUpdateCallback()
        {
            this.InvokeOnChanged();
        }
    }
}

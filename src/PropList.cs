/*
 * Keeps a list asset of the graph's props that need UI. The list is rebuilt each time the graph
 * reports a change to its props, and value listeners are notified afterwards. It stays empty until
 * SetGraph hooks it up.
 */
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "PropList", menuName = "ValleLia/TacticMap/Props/PropList")]
    public class PropList : ListValue<Prop>
    {
        private TacticMapGraph _tacticMap;
        private System.Action _onPropsChangedAction;

        /// <summary>
        /// Cached so the same delegate instance is handed to the graph on each SetGraph call.
        /// </summary>
        private System.Action OnPropsChangedAction => _onPropsChangedAction ??= OnPropsChanged;

        public void SetGraph(TacticMapGraph tacticMap)
        {
            _tacticMap = tacticMap;
            if (_tacticMap != null)
            {
                _tacticMap.RegisterOnPropsChanged(OnPropsChangedAction);
            }
        }

        private void OnPropsChanged()
        {
            _value.Clear();
            foreach (Prop prop in _tacticMap.Props)
            {
                if (RequiresUI(prop))
                {
                    _value.Add(prop);
                }
            }

            this.CallOnValueChanged();
        }

        private bool RequiresUI(Prop prop)
        {
            // Null, inactive and module-less props are excluded, and so are props the graph no
            // longer holds.
            if (prop == null || !prop.Active || !_tacticMap.Props.Contains(prop) || prop.Modules.Count == 0)
            {
                return false;
            }
            
            // Hole and Obstacle modules alone do not need UI. Obstacle plus one other module gives
            // 2 > 1, so the prop qualifies; Obstacle alone gives 1 > 1, so it does not.
            var nonDisplayableProps = 0;
            if (prop.TryGetModule(out Hole _))
            {
                nonDisplayableProps++;
            }
            if (prop.TryGetModule(out Obstacle _))
            {
                nonDisplayableProps++;
            }
            if (prop.Modules.Count > nonDisplayableProps)
            {
                return true;
            }

            return false;
        }
    }
}

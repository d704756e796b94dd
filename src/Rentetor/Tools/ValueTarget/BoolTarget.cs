using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Shows one set of objects when the value is true and another set when it is false.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/BoolTarget")]
    public class BoolTarget : ValueTarget<bool>
    {
        [SerializeField] private List<GameObject> _activeWhenTrue = new List<GameObject>();
        [SerializeField] private List<GameObject> _activeWhenFalse = new List<GameObject>();

        protected override void UpdateTarget(bool value)
        {
            foreach (var target in _activeWhenTrue)
            {
                if (target != null)
                {
                    target.SetActive(value);
                }
            }
            foreach (var target in _activeWhenFalse)
            {
                if (target != null)
                {
                    target.SetActive(!value);
                }
            }
        }
    }
}

/*
 * Value target that writes the integer in invariant culture, so it reads the same whatever the
 * player's locale.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Writes the number into a text.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/IntTarget")]
    public class IntTarget : ValueTarget<int>
    {
        [SerializeField] private TMP_Text _text;

        protected override void UpdateTarget(int value)
        {
            // With no text set, SetValue still stores the value; it is only not shown.
            if (_text != null)
            {
                _text.text = value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}

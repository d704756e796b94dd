/*
 * Value target that puts the string into a text as it is, null included.
 */
using TMPro;
using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Writes the string into a text.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/StringTarget")]
    public class StringTarget : ValueTarget<string>
    {
        [SerializeField] private TMP_Text _text;

        protected override void UpdateTarget(string value)
        {
            // With no text set, SetValue still stores the value.
            if (_text != null)
            {
                _text.text = value;
            }
        }
    }
}

using Rentetor.Tools.GUI;
using TMPro;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// The project's UI text: a TextMesh Pro text that can also show its text as a link to an object (hovering a
    /// link opens the object's description).
    /// </summary>
    [AddComponentMenu("Rentetor/UI/RentetorText")]
    public class RentetorText : TextMeshProUGUI
    {
        /// <summary>
        /// Shows the text as a link to <paramref name="link"/>, keyed by its unique id; without a link, or for an
        /// empty text, the plain text.
        /// </summary>
        public void SetLink(string value, IUniqueId link)
        {
            SetText(link == null || string.IsNullOrEmpty(value) ? value : $"<link=\"{link.UniqueId}\">{value}</link>");
        }

        /// <summary>Clears the text, for an element given back to its pool.</summary>
        public void ResetElement()
        {
            SetText(string.Empty);
        }
    }
}

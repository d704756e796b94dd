using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// How a Formatter writes a name into a rich text: inside the named text style, and as a link to the named
    /// object when Link is set. The default format writes the plain text.
    /// </summary>
    [Serializable]
    public struct SFormat
    {
        [SerializeField] private bool _link;
        [SerializeField] private string _style;

        public SFormat(bool link, string style)
        {
            _link = link;
            _style = style;
        }

        public bool Link => _link;

        public string Style => _style;
    }
}

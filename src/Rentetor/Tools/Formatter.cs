using System;
using System.Collections.Generic;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Writes names and texts into rich texts with an SFormat: a style tag around the text, and a link tag keyed
    /// by the object's unique id (hovering it opens the object's description). Expanding a text turns its [TAG]
    /// keywords into their localized names, formatted as links keyed by the tag.
    /// </summary>
    [CreateAssetMenu(fileName = "Formatter", menuName = "Rentetor/Localization/Formatter")]
    public class Formatter : RentetorScriptableObject
    {
        [Serializable]
        private class Keyword
        {
            public string tag;
            public LocalizedStringHandler text;
        }

        [SerializeField] private List<Keyword> _keywords = new List<Keyword>();
        [SerializeField] private SFormat _keywordFormat = new SFormat(true, "Keyword");

        /// <summary>
        /// The object's name (its display name when it has one) in the format, linked by its unique id.
        /// </summary>
        public string Format(object value, SFormat format)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var text = value is IContextualizable contextualizable ? contextualizable.DisplayName : value.ToString();
            return Apply(text, (value as IUniqueId)?.UniqueId, format);
        }

        /// <summary>The text with its keywords expanded, in the format (without a link: it names no object).</summary>
        public string FormatAndExpand(string text, SFormat format) => Apply(Expand(text), null, format);

        /// <summary>Replaces each [TAG] of the keywords by the keyword's name formatted as a link to the tag.</summary>
        private string Expand(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }
            foreach (var keyword in _keywords)
            {
                var tag = $"[{keyword.tag}]";
                if (string.IsNullOrEmpty(keyword.tag) || !text.Contains(tag))
                {
                    continue;
                }
                var name = keyword.text != null && !keyword.text.IsEmpty ? keyword.text.GetLocalizedString() : keyword.tag;
                text = text.Replace(tag, Apply(name, keyword.tag, _keywordFormat));
            }
            return text;
        }

        private static string Apply(string text, string link, SFormat format)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }
            if (!string.IsNullOrEmpty(format.Style))
            {
                text = $"<style={format.Style}>{text}</style>";
            }
            if (format.Link && !string.IsNullOrEmpty(link))
            {
                text = $"<link=\"{link}\">{text}</link>";
            }
            return text;
        }
    }
}

using System.Collections.Generic;
using Rentetor.Tools.PropertyDriver;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Shows a localized string: while enabled it listens to the handler it is given and writes each new text of it
    /// (variables changed, reference changed) into the text component. No handler shows an empty text.
    /// </summary>
    [AddComponentMenu("Rentetor/Localization/LocalizeStringValueTarget")]
    public class LocalizeStringValueTarget : ValueTarget<LocalizedStringHandler>
    {
        [SerializeField] private TMP_Text _text;

        private LocalizedStringHandler _listened;

        /// <summary>The handler shown; its variables can be set to change the text.</summary>
        public LocalizedStringHandler StringHandler => GetValue();

        /// <summary>Adds the properties this component writes, so they are not saved with the scene.</summary>
        public virtual void FillDrivenProperty(HashSet<SDrivenProperty> tracked)
        {
            if (_text != null)
            {
                tracked.Add((_text, "m_text"));
            }
        }

        protected override void UpdateTarget(LocalizedStringHandler value)
        {
            if (value == null)
            {
                Listen(null);
                ApplyString(string.Empty);
                return;
            }
            if (isActiveAndEnabled)
            {
                Listen(value);
            }
        }

        protected virtual void OnEnable()
        {
            Listen(GetValue());
        }

        protected virtual void OnDisable()
        {
            Listen(null);
        }

        /// <summary>Writes the text where it is shown.</summary>
        protected virtual void ApplyString(string value)
        {
            if (_text != null)
            {
                _text.text = value;
            }
        }

        private void Listen(LocalizedStringHandler handler)
        {
            if (_listened == handler)
            {
                return;
            }
            if (_listened != null)
            {
                _listened.StringChanged -= ApplyString;
            }
            _listened = handler;
            if (handler != null)
            {
                // A new listener gets the current text at once.
                handler.StringChanged += ApplyString;
            }
        }
    }
}

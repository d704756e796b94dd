using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Shows the description of its link (an object's unique id) in a description popup while its popup trigger is
    /// open: the first resolver that knows the link gives the description. No link, or a link no resolver knows,
    /// shows nothing.
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/Popups/LinkTrigger")]
    public class LinkTrigger : MonoBehaviour
    {
        [SerializeField] private PopupTrigger _trigger;
        [SerializeField] private DescriptionPopup _popup;
        [SerializeField] private List<LinkResolverModule> _resolvers = new List<LinkResolverModule>();

        private string _link;
        private bool _open;
        private Action<bool> _onTrigger;

        private Action<bool> OnTriggerCallback => _onTrigger ??= OnTrigger;

        /// <summary>Sets the link; an open popup shows the new link's description.</summary>
        public void SetLink(string link)
        {
            _link = link;
            if (_open)
            {
                Refresh();
            }
        }

        /// <summary>Links to the object; null removes the link.</summary>
        public void SetContext(IContextualizable context)
        {
            SetLink(context?.UniqueId);
        }

        private void OnEnable()
        {
            if (_trigger != null)
            {
                _trigger.Listen(OnTriggerCallback, true);
            }
        }

        private void OnDisable()
        {
            if (_trigger != null)
            {
                _trigger.Listen(OnTriggerCallback, false);
            }
            OnTrigger(false);
        }

        private void OnTrigger(bool open)
        {
            _open = open;
            Refresh();
        }

        private void Refresh()
        {
            if (_popup == null)
            {
                return;
            }
            if (_open && TryGetDescription(out var description))
            {
                _popup.Show(description);
            }
            else
            {
                _popup.Hide();
            }
        }

        private bool TryGetDescription(out Description description)
        {
            if (!string.IsNullOrEmpty(_link))
            {
                foreach (var resolver in _resolvers)
                {
                    if (resolver != null && resolver.TryGetValue(_link, out description))
                    {
                        return true;
                    }
                }
            }
            description = null;
            return false;
        }
    }
}

using System;
using TMPro;
using UnityEngine;

namespace Rentetor.Tools.Tutorials
{
    /// <summary>
    /// Shows the tutorial tooltip the factory shows now: its text on the tooltip, which is hidden while no tooltip is
    /// shown. It follows the factory while enabled.
    /// </summary>
    [AddComponentMenu("Rentetor/Tutorials/TutorialTooltipView")]
    public class TutorialTooltipView : MonoBehaviour
    {
        [SerializeField] private TutorialFactory _factory;
        [SerializeField] private GameObject _tooltip;
        [SerializeField] private TMP_Text _text;

        private Action _onFactoryUpdated;

        private Action OnFactoryUpdated => _onFactoryUpdated ??= Refresh;

        private void OnEnable()
        {
            _factory.RegisterUpdateCallback(OnFactoryUpdated, true);
            Refresh();
        }

        private void OnDisable()
        {
            _factory.RegisterUpdateCallback(OnFactoryUpdated, false);
        }

        private void Refresh()
        {
            TutorialTooltip current = _factory.Current;
            _text.SafeSetText(current != null ? current.Text : null);
            _tooltip.SetActive(current != null);
        }
    }
}

using System;
using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// Settings shared by the tilemap shadows: the debug views (casters, receivers) and the volume
    /// optimisation. Every change is announced by OnValueChange, which the shadows listen to.
    /// </summary>
    [CreateAssetMenu(fileName = "OrthographicShadowFactory", menuName = "Rentetor/Rendering/OrthographicShadowFactory")]
    public class OrthographicShadowFactory : RentetorScriptableObject
    {
        [SerializeField] private bool _casterView;
        [SerializeField] private bool _receiverView;
        [SerializeField] private bool _optimiseVolumes = true;

        public event Action OnValueChange;

        public void ToggleCasterView()
        {
            _casterView = !_casterView;
            CallOnValueChange();
        }

        public void ToggleReceiverView()
        {
            _receiverView = !_receiverView;
            CallOnValueChange();
        }

        public void ToogleShadowOptimisationMode()
        {
            _optimiseVolumes = !_optimiseVolumes;
            CallOnValueChange();
        }

        /// <summary>
        /// Makes every shadow refresh.
        /// </summary>
        public void CallOnValueChange()
        {
            OnValueChange?.Invoke();
        }
    }
}

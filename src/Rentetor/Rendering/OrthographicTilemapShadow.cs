using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// The shadow of the tilemap on its object, identified in the shadow maps by TilemapFloatId.
    /// Its listeners are told to update when it is enabled and when the factory's settings change.
    /// </summary>
    [AddComponentMenu("Rentetor/Rendering/OrthographicTilemapShadow")]
    public class OrthographicTilemapShadow : MonoBehaviour
    {
        private static int _lastId;

        [SerializeField] private OrthographicShadowFactory _factory;

        private readonly List<IShadowListener> _listeners = new List<IShadowListener>();
        private Action _onValueChange;
        private int _id;

        /// <summary>
        /// Unique among the shadows, from 1.
        /// </summary>
        public float TilemapFloatId => _id != 0 ? _id : _id = ++_lastId;

        private Action OnValueChangeAction => _onValueChange ??= Refresh;

        public void Listen(IShadowListener listener, bool toggle)
        {
            if (!toggle)
            {
                _listeners.Remove(listener);
                return;
            }
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        private void OnEnable()
        {
            if (_factory != null)
            {
                _factory.OnValueChange += OnValueChangeAction;
            }
            Refresh();
        }

        private void OnDisable()
        {
            if (_factory != null)
            {
                _factory.OnValueChange -= OnValueChangeAction;
            }
        }

        private void Refresh()
        {
            // A copy, as a listener may stop listening while it updates.
            foreach (IShadowListener listener in _listeners.ToArray())
            {
                listener.UpdateShadow();
            }
        }
    }
}

using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// The black screen that covers the game while a scene loads. Active is true while the screen fully covers it;
    /// onLoad is raised with true once it is fully covered, and with false once it is uncovered again.
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/BlackScreen")]
    public class BlackScreen : MonoBehaviour
    {
        [SerializeField] private CanvasFade _fade;

        public static bool Active { get; private set; }

        public static event Action<bool> onLoad;

        /// <summary>Fades the black screen in (show) or out, and tells the listeners once the fade ends.</summary>
        public IEnumerator Show(bool show)
        {
            if (!show)
            {
                Active = false;
            }
            _fade.Fade(show);
            while (_fade.enabled)
            {
                yield return null;
            }
            Active = show;
            onLoad?.Invoke(show);
        }
    }
}

using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Cached access to the main camera, which the engine looks up by searching the scene.
    /// </summary>
    public static class CameraUtility
    {
        private static Camera _main;

        /// <summary>
        /// The main camera; looked up again once the cached one is destroyed.
        /// </summary>
        public static Camera main
        {
            get
            {
                if (_main == null)
                {
                    _main = Camera.main;
                }
                return _main;
            }
        }
    }
}

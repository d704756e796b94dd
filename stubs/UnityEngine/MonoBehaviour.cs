// Stand-in for UnityEngine.MonoBehaviour: a script whose messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy) EngineLoop sends, and which runs coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool Started { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObject is null || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(routine);
    }
}

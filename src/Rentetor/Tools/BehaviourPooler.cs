using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// A pooler of scene components: elements are instances of the prefab under the root; a handed-out element's
    /// game object is active, a free one's inactive.
    /// </summary>
    [Serializable]
    public class BehaviourPooler<T> : Pooler<T> where T : Component
    {
        [SerializeField] private T _prefab;
        [SerializeField] private Transform _root;

        public BehaviourPooler(int initialCount) : base(initialCount)
        {
        }

        public Transform Root => _root;

        protected override T Create() => UnityEngine.Object.Instantiate(_prefab, _root);

        protected override void OnGet(T element) => element.gameObject.SetActive(true);

        protected override void OnFree(T element) => element.gameObject.SetActive(false);

        protected override void Destroy(T element)
        {
            if (element != null)
            {
                UnityEngine.Object.Destroy(element.gameObject);
            }
        }
    }
}

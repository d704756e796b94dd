using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A step an activator runs between the state it leaves and the state it enters (an animation,
    /// a turn change, an attack...): BeforeTransition, then the routine of GetRun to its end, then
    /// AfterTransition.
    /// </summary>
    public abstract class TransitionView : MonoBehaviour
    {
        public IEnumerator Run()
        {
            BeforeTransition();
            yield return GetRun();
            AfterTransition();
        }

        protected virtual void BeforeTransition()
        {
        }

        protected abstract IEnumerator GetRun();

        protected virtual void AfterTransition()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}

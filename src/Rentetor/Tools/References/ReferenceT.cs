namespace Rentetor.Tools.References
{
    /// <summary>
    /// Asset slot holding one object of type T; setting a different object notifies the listeners.
    /// </summary>
    public class Reference<T> : Reference
    {
        protected T _object;

        public T Object
        {
            get
            {
                CheckObjectValidity();
                return _object;
            }
        }

        public override bool HasValue
        {
            get
            {
                CheckObjectValidity();
                return _object is UnityEngine.Object unityObject ? unityObject != null : _object != null;
            }
        }

        public virtual void SetObject(T obj = default)
        {
            if (Equals(_object, obj))
            {
                return;
            }
            _object = obj;
            InvokeOnChanged();
        }

        /// <summary>
        /// With toggle, makes obj the referenced object; without, empties the reference only while it still holds obj,
        /// so the last one to register keeps it.
        /// </summary>
        public void RegisterObject(T obj, bool toggle)
        {
            if (toggle)
            {
                SetObject(obj);
            }
            else if (Equals(_object, obj))
            {
                SetObject(default);
            }
        }

        /// <summary>Runs before the object is read, so a derived reference can repair or create it.</summary>
        protected virtual void CheckObjectValidity()
        {
        }

        public override void Reset()
        {
            SetObject(default);
        }
    }
}

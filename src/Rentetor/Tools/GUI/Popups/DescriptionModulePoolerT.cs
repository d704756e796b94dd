using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Description module pooler over a pooler of <typeparamref name="TModule"/>; Process tells which items it
    /// shows.
    /// </summary>
    public abstract class DescriptionModulePooler<TModule, TPooler> : DescriptionModulePooler
        where TModule : DescriptionModule
        where TPooler : Pooler<TModule>
    {
        [SerializeField] private TPooler _pooler;

        public override bool TryShow(DescriptionItem descriptionItem, Transform parent, out DescriptionModule module)
        {
            if (!Process(descriptionItem))
            {
                module = null;
                return false;
            }
            var element = _pooler.Get();
            element.transform.SetParent(parent, false);
            element.Process(descriptionItem);
            module = element;
            return true;
        }

        public override void Free(DescriptionModule module)
        {
            if (module is TModule element)
            {
                _pooler.Free(element);
            }
        }

        /// <summary>True for the items this pooler's modules show.</summary>
        protected abstract bool Process(DescriptionItem descriptionItem);
    }
}

using System.Collections.Generic;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Something that shows a list of items and can be handed the whole list at once.
    /// </summary>
    public interface IListController<T>
    {
        void SetItems(List<T> items);
    }
}

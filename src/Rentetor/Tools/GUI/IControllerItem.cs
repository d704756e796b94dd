namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A pooled entry of a list view, showing the one item it is given.
    /// </summary>
    public interface IControllerItem<in T>
    {
        void SetItem(T item);
    }
}

// Stand-in for UnityEngine.Timeline.IPropertyCollector: what a track tells the editor's timeline preview about the
// properties it drives, so the preview can restore them.
namespace UnityEngine.Timeline
{
    public interface IPropertyCollector
    {
        void AddFromName(Component component, string name);
    }
}

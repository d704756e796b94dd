// Stand-in for UnityEngine.CanvasGroup: a group of UI elements faded together; it holds its values and draws nothing.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
    }
}

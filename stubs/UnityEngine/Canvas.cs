// Stand-in for UnityEngine.Canvas: the root of a UI hierarchy; it holds its enabled state and draws nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}

// Stand-in for UnityEngine.IExposedPropertyTable: a table that resolves exposed references (by name) to objects of the
// scene, such as a PlayableDirector for the timelines it plays.
namespace UnityEngine
{
    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);

        Object GetReferenceValue(PropertyName id, out bool idValid);
    }
}

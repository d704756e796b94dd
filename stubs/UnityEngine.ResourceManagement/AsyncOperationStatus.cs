// Stand-in for ResourceManagement's AsyncOperationStatus (UnityEngine.ResourceManagement.AsyncOperations).
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }
}

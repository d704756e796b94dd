using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Base of the project's data assets (tables, computers, references, values).
    /// </summary>
    public class RentetorScriptableObject : ScriptableObject
    {
    }
}

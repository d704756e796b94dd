namespace Rentetor.Tools.PropertyDriver
{
    /// <summary>
    /// Serialized property paths of the engine's components, which keep a property's value in a
    /// field named after it: "m_" and the property name in Pascal case.
    /// </summary>
    public static class UnityPropertyPaths
    {
        /// <summary>
        /// The serialized field a property setter writes, e.g. "sprite" gives "m_Sprite".
        /// </summary>
        public static string GetSetterPropertyPath(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return propertyName;
            }
            return "m_" + char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1);
        }
    }
}

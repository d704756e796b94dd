namespace Rentetor.Tools.PropertyDriver
{
    /// <summary>
    /// Serialized property paths of the project's components, which keep a property's value in a
    /// field named after it: "_" and the property name in camel case.
    /// </summary>
    public static class RentetorPropertyPaths
    {
        /// <summary>
        /// The serialized field a property setter writes, e.g. "Text" gives "_text".
        /// </summary>
        public static string GetSetterPropertyPath(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return propertyName;
            }
            return "_" + char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1);
        }
    }
}

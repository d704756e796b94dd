namespace Rentetor.Tools
{
    /// <summary>
    /// Turns the key of a text link (an object's unique id) into the description its tooltip shows; each module
    /// knows one kind of object.
    /// </summary>
    public abstract class LinkResolverModule : RentetorScriptableObject
    {
        public abstract bool TryGetValue(string link, out Description result);
    }
}

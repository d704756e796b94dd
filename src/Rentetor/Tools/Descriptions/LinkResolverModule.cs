namespace Rentetor.Tools { public abstract class LinkResolverModule : RentetorScriptableObject { } }

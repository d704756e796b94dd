namespace Rentetor.Tools { public abstract class ContextualizableDescriptor<T> : RentetorScriptableObject where T : IContextualizable { } }

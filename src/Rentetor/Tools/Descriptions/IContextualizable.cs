namespace Rentetor.Tools { public interface IContextualizable { } }

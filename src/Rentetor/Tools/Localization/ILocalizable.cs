namespace Rentetor.Tools.Localization { public interface ILocalizable { } }

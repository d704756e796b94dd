namespace Rentetor.Tools.Localization { public static class LocalizationExtensions { } }

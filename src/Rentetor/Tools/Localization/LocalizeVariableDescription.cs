namespace Rentetor.Tools.Localization { public class LocalizeVariableDescription : RentetorScriptableObject { } }

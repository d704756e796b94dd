namespace Rentetor.Tools.GUI.Popups { public abstract class DescriptionModulePooler<TM,TP> : RentetorScriptableObject { } }

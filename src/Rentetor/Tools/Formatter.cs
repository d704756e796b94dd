namespace Rentetor.Tools { public class Formatter : RentetorScriptableObject { } }

namespace Rentetor.Tools.GUI { public class SpriteFont : RentetorScriptableObject { } }

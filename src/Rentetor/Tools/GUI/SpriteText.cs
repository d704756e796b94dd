namespace Rentetor.Tools.GUI { public class SpriteText : UnityEngine.MonoBehaviour { } }

namespace Rentetor.Tools { public class RentetorText : UnityEngine.MonoBehaviour { } }

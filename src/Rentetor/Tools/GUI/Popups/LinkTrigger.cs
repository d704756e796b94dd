namespace Rentetor.Tools.GUI.Popups { public class LinkTrigger : UnityEngine.MonoBehaviour { } }

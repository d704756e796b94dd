namespace Rentetor.Tools.GUI.Popups { public abstract class DescriptionModule : UnityEngine.MonoBehaviour { } }

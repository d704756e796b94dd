namespace Rentetor.Tools.Localization { public class LocalizeStringVariable : UnityEngine.MonoBehaviour { } }

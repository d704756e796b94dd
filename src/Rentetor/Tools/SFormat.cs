namespace Rentetor.Tools { [System.Serializable] public struct SFormat { public SFormat(bool a, string b){} } }

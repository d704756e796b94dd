namespace Rentetor.Tools { public enum EItemType { Title, Description, Text, Separator, WeaponPreview } }

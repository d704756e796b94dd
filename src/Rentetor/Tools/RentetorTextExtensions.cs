namespace Rentetor.Tools { public static class RentetorTextExtensions { } }

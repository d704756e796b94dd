namespace Rentetor.Tools { public class DescriptionItem { } }

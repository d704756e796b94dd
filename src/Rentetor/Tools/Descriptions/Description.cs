namespace Rentetor.Tools { public class Description { } }

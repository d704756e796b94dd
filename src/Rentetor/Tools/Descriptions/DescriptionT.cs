namespace Rentetor.Tools { public class Description<T> : Description { } }

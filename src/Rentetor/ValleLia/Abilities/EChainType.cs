namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// How an ability stands towards the other abilities of its dependency chain.
    /// </summary>
    public enum EChainType
    {
        /// <summary>Not shown as part of any chain.</summary>
        None,
        /// <summary>An ability that needs no other.</summary>
        Alone,
        /// <summary>Each ability of the chain needs the one before it.</summary>
        Chained,
    }
}

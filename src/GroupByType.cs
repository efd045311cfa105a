namespace Libs
{
    /// <summary>
    /// Report type grouping
    /// </summary>
    public enum GroupByType
    {
        /// <summary>
        /// None is 0, the default when no grouping is set.
        /// </summary>
        None,
        POS,
        Cashier,
        Store,
        POSType
    };
}

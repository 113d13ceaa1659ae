namespace Jalnovik.EDS.ExcelAddIn.Core.Utils
{
    /// <summary>
    /// Kind of one item of a comma expression.
    /// </summary>
    public enum CommaExpressItemType
    {
        Unknown,
        /// <summary>
        /// A value or keyword, e.g. 7, NA, ALL.
        /// </summary>
        SingleValueItem,
        /// <summary>
        /// An interval, e.g. [1,5).
        /// </summary>
        ContinousRangeItem,
        /// <summary>
        /// A stepped interval, e.g. [1,5]/2.
        /// </summary>
        DiscreteRangeItem
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.Utils
{
    /// <summary>
    /// How the items of a condition comma expression combine: the first two match when
    /// an item matches (OR), the last two when no item matches (NOT OR).
    /// </summary>
    public enum CommaExpressItemComputeType
    {
        ComputeAllPass,
        ComputeOneFalse,
        ComputeAllFalse,
        ComputeOneTrue
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.Const
{
    /// <summary>
    /// Branch of a range or reference; values are the RangeFullInfo.BranchType codes of the platform.
    /// </summary>
    public enum BranchType
    {
        Main = 0,
        Branch = 1
    }
}

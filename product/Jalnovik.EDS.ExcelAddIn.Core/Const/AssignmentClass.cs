namespace Jalnovik.EDS.ExcelAddIn.Core.Const
{
    /// <summary>
    /// Statement selectors for CompileForTableComputeResult.GenStmtSelector.
    /// </summary>
    public static class AssignmentClass
    {
        /// <summary>
        /// Table entity to VB: generate the NA-row (4), none-row (2) and unassigned-variable (1) branches,
        /// i.e. CompileForTableComputeResult.SELECT_NORMAL.
        /// </summary>
        public const int ParseEntityToVB = 7;
    }
}

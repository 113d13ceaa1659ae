namespace Jalnovik.EDS.ExcelAddIn.Core.Const
{
    /// <summary>
    /// Kind of logic table read under a data row.
    /// </summary>
    public enum TableType
    {
        /// <summary>
        /// Zero: LogicTableReader leaves the PBom reader's TableLogicType at its default.
        /// </summary>
        PBomRange = 0,
        XLogicTable,
        YLogicTable,
        CrossLogicTable,
        OtherTable,
        FilterTable,

        /// <summary>
        /// Vertical logic table, the name DataReaderBaseForCondition uses.
        /// </summary>
        Y = YLogicTable
    }
}

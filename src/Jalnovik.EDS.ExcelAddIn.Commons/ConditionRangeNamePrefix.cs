namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// Prefixes of the Excel names that mark logic tables and their parts; the member names are the prefixes.
    /// </summary>
    public enum ConditionRangeNamePrefix
    {
        XLogic,
        YLogic,
        CrossLogic,
        MergedXLogic,
        Routing,
        DataFilter,
        SingleColumnConditionValue,
        MultipleColumnConditionValue,
        SinglePoint,
        ConditionColumnForIgnoreAll,
        ConditionInColumn,
        ResultData
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// Query查询类型
    /// </summary>
    public enum GenQueryType
    {
        /// <summary>
        /// 不是Query查询类型
        /// </summary>
        NotGenQuery = 0,
        /// <summary>
        /// 图幅配置表查询类型
        /// </summary>
        DrawingQuery = 1,
        /// <summary>
        /// 参数配置表查询类型
        /// </summary>
        ParaQuery = 2,
        /// <summary>
        /// 零件号配置表查询类型
        /// </summary>
        PartNoQuery = 3
    }
}

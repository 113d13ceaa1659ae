namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// EPD操作对象范围
    /// </summary>
    public enum OperationRange
    {
        /// <summary>
        /// 未知对象类型（需找到原因）
        /// </summary>
        Unknown,
        /// <summary>
        /// Unknown comes first, so it is 0, the default of an unset field.
        /// </summary>
        ODS_M,
        ODS_D,
        EBOM_M,   
    }
}

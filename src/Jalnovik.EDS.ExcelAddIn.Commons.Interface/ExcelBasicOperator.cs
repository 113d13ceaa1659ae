namespace Jalnovik.EDS.ExcelAddIn.Commons.Interface
{
    /// <summary>
    /// Base of the readers that work on the workbook; they reach the cells through ExcelSheetShadow.
    /// </summary>
    public abstract class ExcelBasicOperator
    {
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Core.Const
{
    /// <summary>
    /// EPD document file type. Only ever cast from and to the platform's int file-type codes,
    /// so no member is named here.
    /// </summary>
    public enum FileTypeFlag
    {
    }
}

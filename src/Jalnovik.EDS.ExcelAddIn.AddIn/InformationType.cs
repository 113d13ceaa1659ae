namespace Jalnovik.EDS.ExcelAddIn.AddIn
{
    /// <summary>
    /// Kinds of messages the add-in shows.
    /// </summary>
    public enum InformationType
    {
        CompilationError,
        Exception
    }
}

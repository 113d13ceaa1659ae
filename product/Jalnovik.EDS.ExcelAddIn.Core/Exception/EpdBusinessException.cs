namespace Jalnovik.EDS.ExcelAddIn.Core.Exception
{
    /// <summary>
    /// A business error reported to the user.
    /// </summary>
    public class EpdBusinessException : System.Exception
    {
        public EpdBusinessException(string message)
            : base(message)
        {
        }
    }
}

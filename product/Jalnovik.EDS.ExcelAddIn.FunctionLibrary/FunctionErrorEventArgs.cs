using System;

namespace Jalnovik.EDS.ExcelAddIn.FunctionLibrary
{
    /// <summary>
    /// Run-time message of a generated run item (DoWhile loop trace, failed formula, ...).
    /// </summary>
    public class FunctionErrorEventArgs : EventArgs
    {
        public FunctionErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }
}

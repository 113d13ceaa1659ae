using Jalnovik.EDS.ExcelAddIn.Commons.View;

namespace Jalnovik.EDS.ExcelAddIn.Commons.Data
{
    /// <summary>
    /// An error found in the workbook: where it is, its message and the generated code line concerned.
    /// </summary>
    public class ErrorInformation
    {
        public ErrorInformation(ViewRange range, string rangeName, string message, string codeLine)
        {
            Range = range;
            RangeName = rangeName;
            Message = message;
            CodeLine = codeLine;
        }

        public ViewRange Range { get; private set; }

        public string RangeName { get; private set; }

        public string Message { get; private set; }

        public string CodeLine { get; private set; }
    }
}

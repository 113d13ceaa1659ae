namespace Jalnovik.EDS.ExcelAddIn.Business.RunItemBase
{
    /// <summary>
    /// Why a BOM or a BOM item was set non-standard: the reason code and its detail (range name, parameter names, log).
    /// </summary>
    public class UnstandardReason
    {
        public UnstandardReason(int reason, string detail)
        {
            this.Reason = reason;
            this.Detail = detail;
        }

        public int Reason { get; private set; }

        public string Detail { get; private set; }
    }
}

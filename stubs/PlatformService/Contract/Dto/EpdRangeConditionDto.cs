// Stand-in for the EGI platform service contract (remote service in the real product).

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    /// <summary>
    /// Condition part of a range configuration.
    /// </summary>
    public class EpdRangeConditionDto
    {
        public string ColumnName { get; set; }

        public string ResultColumnNameList { get; set; }

        public int? Offset { get; set; }

        public int? MaxPropCount { get; set; }

        public int? PerPropExcelCol { get; set; }
    }
}

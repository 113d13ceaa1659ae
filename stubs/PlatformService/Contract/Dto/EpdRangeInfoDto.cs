// Stand-in for the EGI platform service contract (remote service in the real product).
using System.Collections.Generic;

namespace Jalnovik.EGI.PlatformService.Contract.Dto
{
    /// <summary>
    /// Configuration of an Excel range.
    /// </summary>
    public class EpdRangeInfoDto
    {
        public EpdRangeFullInfoDto RangeFullInfo { get; set; }

        public EpdRangeConditionDto RangeCondition { get; set; }

        public List<EpdColumnConfigDto> ColumnInfoList { get; set; }
    }
}

/*
 * Reads limitation rows into LimitationEntity objects, adding nothing to the condition-aware base
 * reader.
 */
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class LimitationReader : DataReaderBaseForCondition<LimitationEntity>
    {
        public LimitationReader(EpdRangeInfoDto config) : base(config)
        {
        }
    }
}

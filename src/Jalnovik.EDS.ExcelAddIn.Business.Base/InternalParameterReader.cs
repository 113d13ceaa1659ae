/*
 * Reads internal parameter rows with the base full-range read. AllowReCalculate is set only for
 * IDs above 10000, so ID 10001 gives true and 10000 gives false.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class InternalParameterReader : DataReaderBase<InternalParameterEntity>
    {
        public InternalParameterReader(EpdRangeInfoDto config) : base(config)
        {
        }

        public override List<InternalParameterEntity> GetDataListWithFullRange()
        {
            var result = base.GetDataListWithFullRange();
            result.ForEach(o => o.AllowReCalculate = o.ID > 10000);
            return result;
        }

        /// <summary>
        /// Calls the base read directly rather than through the virtual method, so its result
        /// matches the override above.
        /// </summary>
        public List<InternalParameterEntity> GetDataListWithFullRangeWithSystemParameter()
        {
            var result = base.GetDataListWithFullRange();
            result.ForEach(o => o.AllowReCalculate = o.ID > 10000);
            return result;
        }
    }
}

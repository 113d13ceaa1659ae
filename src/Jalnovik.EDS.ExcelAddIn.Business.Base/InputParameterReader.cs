/*
 * Reads the input parameter range through DataReaderBase and marks each entity as recalculable
 * when its ID is above 10000, so ID 10001 is marked and 10000 is not; both public methods return
 * this same result.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class InputParameterReader : DataReaderBase<InputParameterEntity>
    {
        public InputParameterReader(EpdRangeInfoDto config) : base(config) { }

        public override List<InputParameterEntity> GetDataListWithFullRange()
        {
            List<InputParameterEntity> list = base.GetDataListWithFullRange();
            list.ForEach(o => o.AllowReCalculate = o.ID > 10000);
            return list;
        }

        public List<InputParameterEntity> GetDataListWithFullRangeWithSystemParameter()
        {
            List<InputParameterEntity> list = base.GetDataListWithFullRange();
            list.ForEach(o => o.AllowReCalculate = o.ID > 10000);
            return list;
        }
    }
}

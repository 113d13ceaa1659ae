/*
 * Reads a range into TitleCAEntity objects with DataReaderBase behaviour unchanged, adding only
 * the constructor.
 */
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class TitleIdReader : DataReaderBase<TitleCAEntity>
    {
        public TitleIdReader(EpdRangeInfoDto config) : base(config) { }

    }
}

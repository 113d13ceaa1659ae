/*
 * A reader for change-record entities that adds nothing to the base reader apart from passing its
 * range configuration through.
 */
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class ChangeRecordReader:DataReaderBase<ChangeRecordEntity>
    {
        public ChangeRecordReader(EpdRangeInfoDto config):base(config)
        {
                
        }
    }
}

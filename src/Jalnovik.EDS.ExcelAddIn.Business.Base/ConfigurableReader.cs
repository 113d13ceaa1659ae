/*
 * Reads configured Excel ranges into ConfigableEntity lists by handing the range configuration to
 * the condition-aware base reader, adding no logic of its own.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{

    /// <summary>
    /// 这个读取器用于读取文件类型为非四表的文件.
    /// </summary>
    public class ConfigurableReader : DataReaderBaseForCondition<ConfigableEntity>
    {
        public ConfigurableReader(EpdRangeInfoDto config)
            : base(config)
        {
        }

        /// <summary>
        /// Overridden only to forward to the base implementation, so the full-range read behaves
        /// exactly as the base reader's.
        /// </summary>
        public override List<ConfigableEntity> GetDataListWithFullRange()
        {
            return base.GetDataListWithFullRange();
        }
    }
}

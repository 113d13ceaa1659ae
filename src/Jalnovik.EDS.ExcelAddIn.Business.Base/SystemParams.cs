/*
 * Keeps a fixed list of system parameters as InputParameterEntity objects.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 系统参数
    /// 
    /// 主要目的：编辑器内部使用PN等系统参数，
    /// 标记为输入参数类型存于服务端数据为了获取更多的EPD规则的参数在编辑器端进行联动计算
    /// </summary>
    public class SystemParams
    {
        /// <summary>
        /// Each entry has only PropertyName set; ID and the other fields keep their defaults.
        /// </summary>
        private static readonly List<InputParameterEntity> SysParams = new List<InputParameterEntity>
        {
            // 系统参数
            new InputParameterEntity{PropertyName = "PN" },
            new InputParameterEntity{PropertyName = "CURFlOOR"},
            new InputParameterEntity{PropertyName = "CURFlOORID"},
            new InputParameterEntity{PropertyName = "CURRENTDOOR"},
            new InputParameterEntity{PropertyName = "MATSUFFIX"},
            new InputParameterEntity{PropertyName = "RUNTYPE"},
            new InputParameterEntity{PropertyName = "PARTNUMBER"},
            new InputParameterEntity{PropertyName = "CURNBENT"},
            // 支线Wtms
            new InputParameterEntity{PropertyName = "WTMS"},
            new InputParameterEntity{PropertyName = "WTMS2"},
            new InputParameterEntity{PropertyName = "WTMS_AR"},

        };

        /// <summary>
        /// Returns the same static list on every call, so any caller that adds, removes or edits
        /// entries changes what all later callers get.
        /// </summary>
        public static List<InputParameterEntity> GetSystemParams()
        {
            return SysParams;
        }
    }
}

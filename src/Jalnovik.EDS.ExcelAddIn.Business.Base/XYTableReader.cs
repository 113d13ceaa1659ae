/*
 * Reads XY table ranges through the conditional reader base and supplies the table type, which it
 * takes from the conditions of the row entity held in TempRowEntity.
 */
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.DTO;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// XY表读取类
    /// </summary>
    public class XYTableReader : DataReaderBaseForCondition<XYTableEntity>
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="config">指定RALL文档信息</param>
        public XYTableReader(EpdRangeInfoDto config)
            : base(config)
        {
        }

        protected override string GetTableType()
        {
            var typeEntity = TempRowEntity as XYTableEntity;

            if (typeEntity != null && typeEntity.Condition != null)
            {
                // Only the first condition counts: its first result's Key, or R:1 when it has no
                // results. No conditions, a non-XY entity or an empty key also give R:1.
                string tableType = typeEntity.Condition.Select(o => o.Results.Any() ? o.Results[0].Key : "R:1").FirstOrDefault();
                if (string.IsNullOrEmpty(tableType))
                {
                    tableType = "R:1";
                }

                return tableType;
            }
            else
            {
                return "R:1";
            }
        }
    }
}

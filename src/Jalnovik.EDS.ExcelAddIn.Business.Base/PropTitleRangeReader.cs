/*
 * Reads property title rows through the base reader, then fills in each row's order, property
 * name, property ID and internal parameter. These come from the row's "ID" value, the cached sheet
 * cells and the numeric suffix of the range name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 属性表示列范围读取
    /// </summary>
    public class PropTitleRangeReader : DataReaderBase<PropTitleRangeEntity>
    {
        public PropTitleRangeReader(EpdRangeInfoDto config)
            : base(config)
        {
            
        }

        /// <summary>
        /// 重写属性表示读取方法，使从磁盘上读取的属性列表带上表示列信息
        /// 表示列有：属性ID，属性名称，属性英文缩写内部参数
        /// </summary>
        /// <returns></returns>
        public override List<PropTitleRangeEntity> GetDataListWithFullRange()
        {
            List<PropTitleRangeEntity> result = base.GetDataListWithFullRange();
            foreach (PropTitleRangeEntity entity in result)
            {
                // A row without an integer "ID" stays in the result but keeps none of these extra
                // fields.
                if (!entity.Data.ContainsKey(@"ID"))
                {
                    continue;
                }
                string value = entity.Data[@"ID"];
                int id = 0;
                if (!int.TryParse(value, out id))
                {
                    continue;
                }
                entity.OrderId = id;

                //缓存名称列

                entity.PropName = TempCache[1, 2] ?? @"";

                //缓存对应的属性域ID
                string[] fullrangenameid = Config.RangeFullInfo.Name.Split('_');
                int tempnameid = 0;
                // For a range named "Prop_25", the last segment gives PropId 25. A name whose last
                // segment is not an integer leaves PropId and PropInternalPara unset.
                if (int.TryParse(fullrangenameid.Last(), out tempnameid))
                {
                    entity.PropId = tempnameid;
                    // Converts the sheet row into a cache row where StartRow maps to 1: RowIndex
                    // 12 with StartRow 10 reads cache row 3.
                    entity.PropInternalPara = TempCache[entity.RowIndex - (TempCache.StartRow - 1), 2] ?? @"";
                }

            }

            return result;
        }
    }
}

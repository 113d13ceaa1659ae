/*
 * Reads formula rows exactly as FormulaReader does, then sets IsPropFormula to true on every
 * returned entity. Dropped or skipped rows are not in the list, so they are not marked.
 */
using System.Collections.Generic;
using System.Drawing;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class PropFormulaReader : FormulaReader
    {
        public PropFormulaReader(EpdRangeInfoDto config) : base(config)
        {
        }

        /// <summary>
        /// 主要用途=>设置产品公式标识
        /// </summary>
        /// <param name="listRange"></param>
        /// <returns></returns>
        protected override List<FormulaEntity> GetRealData(List<Point> listRange)
        {
            var list = base.GetRealData(listRange);

            list.ForEach(o => o.IsPropFormula = true);

            return list;
        }
    }
}

/*
 * Reads script rows into ScriptEntity objects, using the base reader's span splitting and column
 * mapping unchanged.
 */
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 脚本，如果是表达式则无须结果列
    /// </summary>
    public class FormulaScriptReader : DataReaderBase<ScriptEntity>
    {
        public FormulaScriptReader(EpdRangeInfoDto config) : base(config)
        {
        }
    }
}

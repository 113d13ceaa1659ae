using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;
using LogicType = Jalnovik.EDS.ExcelAddIn.Core.Const.TableType;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Ranges whose rows embed a logic table in their Condition column, read through ExcelEntityRead.
    /// </summary>
    [Collection("Excel")]
    public class LogicTableTests
    {
        /// <summary>
        /// Reads the range with the named reader; the condition column is "Condition", two cells per condition.
        /// </summary>
        internal static List<T> Read<T>(string sheet, string range, string reader, int maxProps, string results, params string[] columns)
        {
            var config = Config(range, sheet, reader, columns);
            config.RangeCondition = new EpdRangeConditionDto
            {
                ColumnName = "Condition",
                Offset = 0,
                MaxPropCount = maxProps,
                PerPropExcelCol = 2,
                ResultColumnNameList = results
            };
            return (List<T>)new ExcelEntityRead(new List<EpdRangeInfoDto> { config }, new Dictionary<string, object>()).GetDataEntity(range);
        }

        /// <summary>
        /// "cond=value,... -> result=value,..." per logic-table row, rows joined by " | ".
        /// </summary>
        internal static string Text(List<ConditionResult> rows)
        {
            return rows == null ? "null" : string.Join(" | ", rows.Select(r =>
                string.Join(",", r.Conditions.Select(p => p.Key + "=" + p.Value)) + " -> " +
                string.Join(",", r.Results.Select(p => p.Key + "=" + p.Value))));
        }

        [Fact]
        public void LimitationRangeReadsTheXTableOfEachRow()
        {
            new TestWorkbook("LtX")
                .Range("Limit", 1, 1,
                    Row("ID", "Name", "Condition", null, null, null, "Result"),
                    Row("L1", "Door", "Speed", null, "Load"),
                    Row(null, null, "<1", null, ">100", null, "A"),
                    Row(null, null, ">=1", null, "<=100", null, "B"),
                    Row("L2", "Cab", "Width"),
                    Row(null, null, "800", null, null, null, "C"),
                    Row("L3", "Note", "Depth"),
                    Row(null, null, "5", null, null, null, "D"))
                .Name("XLogic1", 2, 3, 3, 4).Name("SingleColumnConditionValue1", 2, 3, 3, 3)
                .Name("XLogic2", 5, 3, 2, 4).Name("SingleColumnConditionValue2", 5, 3, 2, 1)
                .Name("Remark7", 7, 3, 2, 4).Name("SingleColumnConditionValue3", 7, 3, 2, 1)
                .Open();

            var rows = Read<LimitationEntity>("LtX", "Limit", "LimitationReader", 2, "Result", "*ID", "Name", "Condition", "Result");

            Assert.Equal(new[] { "L1", "L2", "L3" }, rows.Select(r => r.Data["ID"]));
            Assert.Equal("Speed=<1,Load=>100 -> Result=A | Speed=>=1,Load=<=100 -> Result=B", Text(rows[0].Condition));
            Assert.Equal(new[] { 3, 4 }, rows[0].Condition.Select(c => c.RowIndex));
            Assert.Equal("Width=800 -> Result=C", Text(rows[1].Condition));
            // a table whose flag names no known layout is left without conditions
            Assert.Null(rows[2].Condition);
        }
    }
}

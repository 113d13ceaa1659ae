/*
 * Tests how ExcelEntityRead and LogicTableReader turn logic tables written into a range's
 * Condition column into ConditionResult lists. Each test lays out a workbook with TestWorkbook and
 * marks each table with a defined name. The name's flag (XLogic, YLogic, CrossLogic, Routing,
 * DataFilter or one with no known layout) picks how the table is read. The test then reads the
 * range and compares the rows as rendered by Text. MapAndCacheTests imports Cfg and Read
 * statically. The Excel collection keeps xUnit from running these tests in parallel with the other
 * workbook tests that share caches.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Interface;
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
        /// A range configuration whose condition column is "Condition", two cells per condition.
        /// </summary>
        internal static EpdRangeInfoDto Cfg(string sheet, string range, string reader, int maxProps, string results, params string[] columns)
        {
            // The configuration from Config gets a RangeCondition that points the reader at the
            // Condition column. PerPropExcelCol 2 matches the layouts below, where each condition
            // value sits two columns after the previous one (columns 3 and 5 for Speed and Load).
            var config = Config(range, sheet, reader, columns);
            config.RangeCondition = new EpdRangeConditionDto
            {
                ColumnName = "Condition",
                Offset = 0,
                MaxPropCount = maxProps,
                PerPropExcelCol = 2,
                ResultColumnNameList = results
            };
            return config;
        }

        internal static List<T> Read<T>(EpdRangeInfoDto config)
        {
            // Each call passes its own new empty dictionary and a reader over this one
            // configuration. GetDataEntity returns a non-generic list, and Cast<T> throws if an
            // item is not a T.
            var read = new ExcelEntityRead(new List<EpdRangeInfoDto> { config }, new Dictionary<string, object>());
            return ((System.Collections.IList)read.GetDataEntity(config.RangeFullInfo.Name)).Cast<T>().ToList();
        }

        /// <summary>
        /// "cond=value,... -> result=value,..." per logic-table row, rows joined by " | ".
        /// </summary>
        internal static string Text(List<ConditionResult> rows)
        {
            // A row with no results ends in " -> " with nothing after it, as in "Speed=1,Load=10
            // -> ".
            return rows == null ? "null" : string.Join(" | ", rows.Select(r =>
                string.Join(",", r.Conditions.Select(p => p.Key + "=" + p.Value)) + " -> " +
                string.Join(",", r.Results.Select(p => p.Key + "=" + p.Value))));
        }

        [Fact]
        public void LimitationRangeReadsTheXTableOfEachRow()
        {
            // Each table carries its layout flag and a numeric suffix. The asserts below show
            // XLogic1 read for L1, XLogic2 for L2 and Remark3 for L3.
            new TestWorkbook("LtX")
                .Range("Limit", 1, 1,
                    Row("ID", "Name", "Condition", null, null, null, "Result"),
                    Row("L1", "Door", "Speed", null, "Load"),
                    Row(null, null, "<1", null, ">100", null, "A"),
                    Row(null, null, ">=1", null, "<=100", null, "B"),
                    Row("L2", "Cab", "Width"),
                    Row(null, null, "800", null, null, null, "C"),
                    Row("L3", "Note", "Depth"),
                    Row(null, null, "5", null, null, null, "D"),
                    Row("L4", "Stop", "End Caluclation"),
                    Row("L5", "Never", "Width"))
                .Name("XLogic1", 2, 3, 3, 4).Name("SingleColumnConditionValue1", 2, 3, 3, 3)
                .Name("XLogic2", 5, 3, 2, 4).Name("SingleColumnConditionValue2", 5, 3, 2, 1)
                .Name("Remark3", 7, 3, 2, 4).Name("SingleColumnConditionValue3", 7, 3, 2, 1)
                .Open();

            // MaxPropCount 2 allows the two conditions Speed and Load. "Result" is the result
            // column read for each table row.
            var rows = Read<LimitationEntity>(Cfg("LtX", "Limit", "LimitationReader", 2, "Result", "*ID", "Name", "Condition", "Result"));

            // L4 ends the calculation: L5 is not read
            Assert.Equal(new[] { "L1", "L2", "L3", "L4" }, rows.Select(r => r.Data["ID"]));
            // There is one ConditionResult per table row below the titles. Row 3 gives Speed=<1
            // and Load=>100 with Result A, and row 4 gives the other pair with B.
            Assert.Equal("Speed=<1,Load=>100 -> Result=A | Speed=>=1,Load=<=100 -> Result=B", Text(rows[0].Condition));
            // RowIndex is the sheet row of each table row, 3 and 4, because the range starts at
            // row 1.
            Assert.Equal(new[] { 3, 4 }, rows[0].Condition.Select(c => c.RowIndex));
            // L2's table has a single condition title, Width, and one value row.
            Assert.Equal("Width=800 -> Result=C", Text(rows[1].Condition));
            // a table whose flag names no known layout is left without conditions
            Assert.Null(rows[2].Condition);
        }

        [Fact]
        public void XYTableRangeSplitsItsYTableAndReadsItsCrossTable()
        {
            // T1 is a vertical table: condition titles Speed and Load run down column 2 with
            // values in columns 4 and 6, followed by result rows R:1 and R:2. T2 is a cross table:
            // Load values run across, Speed values run down, and R:1 is its result title.
            new TestWorkbook("LtXY")
                .Range("XYTable", 1, 1,
                    Row("TNo", "Condition", null, null, null, null, null),
                    Row("T1", "Speed", null, "1", null, "2"),
                    Row(null, "Load", null, "10", null, "20"),
                    Row(null, "R:1", null, "A", null, "B"),
                    Row(null, "R:2", null, "C", null, "D"),
                    Row(),
                    Row("T2", "Load", null, "10", null, "20"),
                    Row(null, "Speed", null, "R:1", null, "R:1"),
                    Row(null, "1", null, "A", null, "B"),
                    Row(null, "2", null, "C", null, "D"),
                    Row())
                .Name("YLogic1", 2, 2, 5, 6).Name("SingleColumnConditionValue1", 2, 2, 4, 6)
                .Name("CrossLogic2", 7, 2, 5, 6).Name("SingleColumnConditionValue2", 7, 2, 4, 6)
                .Open();

            // No result list is given, because in these layouts the result names come from the R:
            // cells inside the table.
            var rows = Read<XYTableEntity>(Cfg("LtXY", "XYTable", "XYTableReader", 3, null, "*TNo", "Condition"));

            // Each value column becomes one ConditionResult. Column 4 gives Speed=1, Load=10 with
            // A and C from the two result rows, and column 6 gives Speed=2, Load=20 with B and D.
            Assert.Equal("Speed=1,Load=10 -> R:1=A,R:2=C | Speed=2,Load=20 -> R:1=B,R:2=D", Text(rows[0].Condition));
            // one sub-entity per result row, from that row to the next
            var subs = rows[0].SubEntityList;
            // RowRange is (first row, last row). R:1 covers row 4 alone, and R:2 runs from row 5
            // through the blank row 6 that closes T1's table.
            Assert.Equal(new[] { new Point(4, 4), new Point(5, 6) }, subs.Select(s => s.RowRange));
            // Each sub-entity keeps every condition column but only the values of its own result
            // row.
            Assert.Equal("Speed=1,Load=10 -> R:1=A | Speed=2,Load=20 -> R:1=B", Text(subs[0].Condition));
            Assert.Equal("Speed=1,Load=10 -> R:2=C | Speed=2,Load=20 -> R:2=D", Text(subs[1].Condition));

            // The cross table gives one ConditionResult per cell: Load from the column title,
            // Speed from the row title, R:1 from the corner cell. Load varies first within each
            // Speed row, so 10 and 20 come for Speed 1, then for Speed 2.
            Assert.Equal("Load=10,Speed=1 -> R:1=A | Load=20,Speed=1 -> R:1=B | Load=10,Speed=2 -> R:1=C | Load=20,Speed=2 -> R:1=D",
                Text(rows[1].Condition));
            // Only the vertical table is split into sub-entities; the cross table gets none.
            Assert.Null(rows[1].SubEntityList);
        }

        [Fact]
        public void XYTableRangeReadsUnevenTables()
        {
            // T3 has two condition areas, each with its own SingleColumnConditionValue name and
            // its own R:1 row below it. T4 has conditions but no result rows. T5's cross table has
            // X and Y where an R: result title would stand.
            new TestWorkbook("LtXY2")
                .Range("XYTable", 1, 1,
                    Row("TNo", "Condition", null, null, null, null, null),
                    Row("T3", "Speed", null, "1", null, "2"),
                    Row(null, "R:1", null, "A", null, "B"),
                    Row(null, "Load", null, "10", null, "20"),
                    Row(null, "R:1", null, "C", null, "D"),
                    Row(),
                    Row("T4", "Speed", null, "1", null, "2"),
                    Row(null, "Load", null, "10", null, "20"),
                    Row(),
                    Row("T5", "Load", null, "10", null, "20"),
                    Row(null, "Speed", null, "X", null, "Y"),
                    Row(null, "1", null, "A", null, "B"),
                    Row())
                .Name("YLogic1", 2, 2, 5, 6).Name("SingleColumnConditionValue1a", 2, 2, 2, 6).Name("SingleColumnConditionValue1b", 4, 2, 2, 6)
                .Name("YLogic2", 7, 2, 3, 6).Name("SingleColumnConditionValue2", 7, 2, 2, 6)
                .Name("CrossLogic3", 10, 2, 4, 6).Name("SingleColumnConditionValue3", 10, 2, 3, 6)
                .Open();

            var rows = Read<XYTableEntity>(Cfg("LtXY2", "XYTable", "XYTableReader", 3, null, "*TNo", "Condition"));

            // each condition area of a vertical table is measured by its own cells
            Assert.Equal("Speed=1 -> R:1=A | Speed=2 -> R:1=B | Load=10 -> R:1=C | Load=20 -> R:1=D", Text(rows[0].Condition));
            // a vertical table without result rows gives its conditions
            Assert.Equal("Speed=1,Load=10 ->  | Speed=2,Load=20 -> ", Text(rows[1].Condition));
            // a cross table without a result title is left without conditions
            Assert.Null(rows[2].Condition);
        }

        [Fact]
        public void ConfigurableRangeReadsRoutingAndFilterTables()
        {
            // R1's routing table spans rows 3 to 5. Row 4 holds only a result, Y, and still
            // counts. R2 starts at row 6, and F1 is a data filter with one condition.
            new TestWorkbook("LtR")
                .Range("Route", 1, 1,
                    Row("ID", "Condition", null, null, null, "Result"),
                    Row("R1", "Step", null, "Line"),
                    Row(null, "1", null, "L1", null, "X"),
                    Row(null, null, null, null, null, "Y"),
                    Row(null, "2", null, "L2", null, "Z"),
                    Row("R2", "Step", null, "Line"),
                    Row(null, "3", null, "L3", null, "W"),
                    Row("F1", "Size"),
                    Row(null, "5", null, null, null, "V"))
                .Name("Routing1", 2, 2, 4, 4).Name("Routing2", 6, 2, 2, 4)
                .Name("DataFilter3", 8, 2, 2, 4).Name("SingleColumnConditionValue3", 8, 2, 2, 1)
                .Open();

            var rows = Read<ConfigableEntity>(Cfg("LtR", "Route", "ConfigurableReader", 2, "Result", "*ID", "Condition", "Result"));

            // a routing row counts when its first cell or a result is filled; the table ends with its range
            Assert.Equal("Step=1,Line=L1 -> Result=X | Step=,Line= -> Result=Y | Step=2,Line=L2 -> Result=Z", Text(rows[0].Condition));
            Assert.Equal("Step=3,Line=L3 -> Result=W", Text(rows[1].Condition));
            Assert.Equal("Size=5 -> Result=V", Text(rows[2].Condition));
            // LogicTableType is set per entity: OtherTable for the two routing tables, FilterTable
            // for the DataFilter one.
            Assert.Equal("OtherTable OtherTable FilterTable", string.Join(" ", rows.Select(r => r.LogicTableType)));
        }

        [Fact]
        public void PBomTableGathersThePartNumberRows()
        {
            // A P-BOM table: title rows 1 and 3 (Floor/Door, then Type) are each followed by a
            // value row. Columns 5 and 6 of the value rows hold a part number and a quantity.
            new TestWorkbook("LtP")
                .Range("PBom", 1, 1,
                    Row("Floor", null, "Door"),
                    Row("1", null, "2", null, "PN01", "1"),
                    Row("Type"),
                    Row("A", null, null, null, "PN02", "2"),
                    Row())
                .Open();
            // The dictionary maps each result name to its sheet column, PN to 5 and QT to 6.
            // PBomPNKeyColumn names which of them marks a row to gather.
            var reader = new LogicTableReader("", null, null, new Dictionary<string, int> { { "PN", 5 }, { "QT", 6 } })
            {
                CurrentLogicTableType = LogicType.PBomRange,
                PBomPNKeyColumn = "PN"
            };

            var rows = reader.GetTableConditions(1, 1, 5, 4, 2, ExcelSheetShadow.Instance("LtP").GetRange("PBom"));

            // All gathered rows merge into a single ConditionResult. It holds the conditions from
            // both title rows and one PN/QT pair per value row, so the result keys repeat.
            Assert.Equal("Floor=1,Door=2,Type=A -> PN=PN01,QT=1,PN=PN02,QT=2", Text(rows));
            Assert.Equal(LogicType.PBomRange, reader.CurrentLogicTableType);
            // YTableResultRows records the sheet rows the part numbers came from, 2 and 4.
            Assert.Equal(new[] { 2, 4 }, reader.YTableResultRows);
            // without a part-number column there are no rows to gather
            reader = new LogicTableReader("", null, null, null) { CurrentLogicTableType = LogicType.PBomRange, PBomPNKeyColumn = "PN" };
            // With a null column map there is no PN column to look up, and the reader returns null
            // rather than an empty list.
            Assert.Null(reader.GetTableConditions(1, 1, 5, 4, 2, ExcelSheetShadow.Instance("LtP").GetRange("PBom")));
        }
    }
}

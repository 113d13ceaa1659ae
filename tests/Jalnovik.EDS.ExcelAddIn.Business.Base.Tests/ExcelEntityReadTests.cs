/*
 * Reads each kind of range through ExcelEntityRead.GetDataEntity(rangeName), the same entry point
 * the add-in uses. Each test opens a TestWorkbook of named ranges, builds configurations with Cfg
 * and hands them to an ExcelEntityRead with a cache dictionary. The result is cast to the expected
 * entity list. A read list goes into that dictionary under the range name, and a second read
 * returns the same instance. A range's configuration can name others it depends on, such as
 * DataDependRangeList or IDDependRange, and the assertions check that those ranges are read and
 * how their rows group the dependent range's rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Each reader of the library run the way the add-in runs it: ExcelEntityRead.GetDataEntity(rangeName).
    /// </summary>
    [Collection("Excel")]
    public class ExcelEntityReadTests
    {
        /// <summary>
        /// A range configuration whose listed columns are entity properties (IsCorrespondMember = 1).
        /// </summary>
        private static EpdRangeInfoDto Cfg(string name, string sheet, string reader, string members, params string[] columns)
        {
            // Marks the comma-separated columns in members as entity properties on the
            // configuration Config builds from the column specs.
            return Members(Config(name, sheet, reader, columns), members.Split(','));
        }

        private static List<T> Read<T>(ExcelEntityRead read, string name)
        {
            // The cast throws if the reader returns a list of a different entity type.
            return (List<T>)read.GetDataEntity(name);
        }

        private static ExcelEntityRead Reader(Dictionary<string, object> cache, params EpdRangeInfoDto[] configs)
        {
            return new ExcelEntityRead(configs.ToList(), cache);
        }

        private static string Message(Action action)
        {
            // Record.Exception catches whatever the read throws. Message looks through one
            // TargetInvocationException layer, so the test compares the message of the exception
            // underneath.
            var e = Record.Exception(action);
            return (e is TargetInvocationException ? e.InnerException : e).Message;
        }

        [Fact]
        public void ParameterReaders_GroupRowsByIdAndFlagRecalculation()
        {
            // In Input, row 3 has no ID, so it continues L's entry, which spans rows 2 to 3. Ids
            // 10001 and 20001 are expected to allow recalculation, and ids 1 and 3 are not.
            new TestWorkbook("EerParams")
                .Range("Input", 1, 1, Row("ID", "Name", "Alias"), Row("1", "L", "length"), Row(null, null, "in mm"), Row("10001", "W", "width"))
                .Range("Internal", 1, 5, Row("ID", "Name"), Row("20001", "Area"), Row("3", "Half"))
                .Open();
            var cache = new Dictionary<string, object>();
            var hidden = Cfg("Hidden", "EerParams", "InputParameterReader", "");
            // A hidden range reads to null, even though the workbook has no Hidden range and the
            // configuration has no columns.
            hidden.RangeFullInfo.IsHide = 1;
            var read = Reader(cache, hidden,
                Cfg("Input", "EerParams", "InputParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name", "Alias"),
                Cfg("Internal", "EerParams", "InternalParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name"));

            var input = Read<InputParameterEntity>(read, "Input");
            Assert.Equal(new[] { "L:2-3:length:False", "W:4-4:width:True" },
                input.Select(p => $"{p.PropertyName}:{p.RowRange.X}-{p.RowRange.Y}:{p.Data["Alias"]}:{p.AllowReCalculate}"));
            Assert.Equal(new[] { true, false }, Read<InternalParameterEntity>(read, "Internal").Select(p => p.AllowReCalculate));
            // Reading a second time returns the cached list and does not build a new one.
            Assert.Same(input, read.GetDataEntity("Input"));
            Assert.Same(input, cache["Input"]);
            Assert.Null(read.GetDataEntity("Hidden"));
        }

        [Fact]
        public void PlainReaders_FillDataAndTheirOwnProperties()
        {
            // In Change, "more" has no Ver, so it is folded into version A. In CAD_Command, the
            // empty command cell on row 3 is folded into "Draw", giving rows 2 to 3.
            new TestWorkbook("EerPlain")
                .Range("Script", 1, 1, Row("No", "Text"), Row("1", "A = 1"), Row("2", "B = 2"))
                .Range("TitleId", 1, 4, Row("No", "Title"), Row("1", "Main"), Row("2", "Side"))
                .Range("Change", 1, 7, Row("Ver", "What"), Row("A", "new"), Row(null, "more"), Row("B", "fix"))
                .Range("CAD_Title_1_SW", 1, 10, Row("Model", "Drawing"), Row("M1", "D1"), Row("M2", "D2"))
                .Range("Prop_Title_7", 1, 13, Row("ID", "Length"), Row("1", "L1"), Row("2", "L2"))
                .Range("CAD_Command_1_SW", 1, 16, Row("Command", "Key"), Row("Draw", "H"), Row("", "W"), Row("Move", "X"))
                .Open();
            var read = Reader(new Dictionary<string, object>(),
                Cfg("Script", "EerPlain", "FormulaScriptReader", "Text", "*No", "Text"),
                Cfg("TitleId", "EerPlain", "TitleIdReader", "", "*No", "Title"),
                Cfg("Change", "EerPlain", "ChangeRecordReader", "", "*Ver", "What"),
                Cfg("CAD_Title_1_SW", "EerPlain", "CADTitleReader", "ModelName", "*ModelName:Model", "EngineeringDrawing:Drawing"),
                Cfg("Prop_Title_7", "EerPlain", "PropTitleRangeReader", "", "*ID", "Name:Length"),
                Cfg("CAD_Command_1_SW", "EerPlain", "CADCommandReader", "CommandTypeString", "*CommandTypeString:Command", "Key"));

            Assert.Equal(new[] { "A = 1", "B = 2" }, Read<ScriptEntity>(read, "Script").Select(s => s.Text));
            Assert.Equal(new[] { "Main", "Side" }, Read<TitleCAEntity>(read, "TitleId").Select(t => t.Data["Title"]));
            Assert.Equal(new[] { "new", "fix" }, Read<ChangeRecordEntity>(read, "Change").Select(c => c.Data["What"]));
            // CadType "SW" comes from the range name suffix, not from any column.
            Assert.Equal(new[] { "M1:D1:SW", "M2:D2:SW" },
                Read<CADTitleInfo>(read, "CAD_Title_1_SW").Select(c => $"{c.ModelName}:{c.EngineeringDrawing}:{c.CadType}"));
            // PropId 7 comes from the suffix of "Prop_Title_7", and PropName "Length" is the sheet
            // header mapped to Name. OrderId and PropInternalPara are the ID and Length cells of
            // each row.
            Assert.Equal(new[] { "1:Length:7:L1", "2:Length:7:L2" },
                Read<PropTitleRangeEntity>(read, "Prop_Title_7").Select(p => $"{p.OrderId}:{p.PropName}:{p.PropId}:{p.PropInternalPara}"));
            Assert.Equal(new[] { "Draw:H:2-3", "Move:X:4-4" },
                Read<CADCommandInfo>(read, "CAD_Command_1_SW").Select(c => $"{c.CommandTypeString}:{c.Data["Key"]}:{c.RowRange.X}-{c.RowRange.Y}"));
        }

        [Fact]
        public void FormulaReaders_ReadRemarkRowsAndEmbeddedXTable()
        {
            // XLogic_Area sits on Area's Condition cell (row 4, column 2). The Area entry spans
            // rows 4 to 6: a header row naming the conditions L and W, then the rows >1,<5 → L*W
            // and <=1 → W.
            new TestWorkbook("EerFormula")
                .Range("XLogic_Area", 4, 2, Row(null, null, null), Row(""), Row(""))
                .Range("SingleColumnConditionValue_Area", 4, 2, Row(null, null), Row(""), Row(""))
                .Range("Formula", 1, 1,
                    Row("Name", "Condition", null, "Formula", "Remark"),
                    Row("Len", null, null, "L*2+W", "plain"),
                    Row("R", null, null, null, "see below"),
                    Row("Area", "L", "W", null, null),
                    Row(null, ">1", "<5", "L*W", null),
                    Row(null, "<=1", null, "W", null))
                .Range("PropFormula", 1, 7, Row("Name", "Formula"), Row("H", "L+1"), Row(null, "x"))
                .Range("Input", 1, 10, Row("ID", "Name"), Row("1", "L"), Row("2", "W"))
                .Open();
            var formula = Conditions(Cfg("Formula", "EerFormula", "FormulaReader", "PropertyName",
                "*PropertyName:Name", "Condition", "Formula", "Remark"), 2, "Formula");
            // The last column, Remark, is marked as a remark column, and Data["Remark"] is read
            // from it.
            formula.ColumnInfoList.Last().IsRemark = 1;
            formula.RangeFullInfo.DataDependRangeList = "Input";
            var cache = new Dictionary<string, object>();
            var read = Reader(cache, formula,
                Cfg("PropFormula", "EerFormula", "PropFormulaReader", "PropertyName", "*PropertyName:Name", "Formula"),
                Cfg("Input", "EerFormula", "InputParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name"));

            var list = Read<FormulaEntity>(read, "Formula");
            // Len's formula L*2+W and Area's conditions both give the value parameters L and W.
            // Row R has no formula, so its PropertyName is empty and no parameters are listed, but
            // its remark is kept.
            Assert.Equal(new[] { "Len:L,W:plain", "::see below", "Area:L,W:" },
                list.Select(f => $"{f.PropertyName}:{string.Join("|", f.ValueParams)}:{f.Data["Remark"]}"));
            Assert.Equal("R", list[1].Data["PropertyName"]);
            Assert.Null(list[0].Condition);
            Assert.Equal(new[] { "L=>1,W=<5 -> Formula=L*W", "L=<=1,W= -> Formula=W" }, list[2].Condition.Select(Text));
            Assert.True(cache.ContainsKey("Input"));
            var prop = Read<FormulaEntity>(read, "PropFormula").Single();
            Assert.True(prop.IsPropFormula);
            // H's entry takes in the row below it, which has no name, giving RowRange (2, 3).
            Assert.Equal(new Point(2, 3), prop.RowRange);
        }

        private static string Text(Commons.ConditionResult c)
        {
            // For example, the Area row >1,<5 prints as "L=>1,W=<5 -> Formula=L*W". A side with no
            // pairs prints empty.
            return string.Join(",", c.Conditions.Select(k => k.Key + "=" + k.Value)) + " -> " + string.Join(",", c.Results.Select(k => k.Key + "=" + k.Value));
        }

        [Fact]
        public void ConditionReaders_ReadEmbeddedLogicTables()
        {
            // Each condition range has its logic tables opened on its first Condition cell. The
            // YLogic_ name for C1 gives PBom a Y table, while Limitation and XYTable use XLogic_
            // tables.
            new TestWorkbook("EerCondition")
                .Range("XLogic_1", 2, 2, Row(null, null, null), Row(""))
                .Range("SingleColumnConditionValue_1", 2, 2, Row(null, null), Row(""))
                .Range("XLogic_2", 4, 2, Row(null, null, null), Row(""))
                .Range("SingleColumnConditionValue_2", 4, 2, Row(""), Row(""))
                .Range("XLogic_T1", 2, 7, Row(null, null, null), Row(""), Row(""))
                .Range("SingleColumnConditionValue_T1", 2, 7, Row(null, null), Row(""), Row(""))
                .Range("YLogic_C1", 2, 11, Row(null, null, null, null), Row(""))
                .Range("SingleColumnConditionValue_C1", 2, 11, Row(null, null, null), Row(""))
                .Range("Limitation", 1, 1,
                    Row("No", "Condition", null, "Message"),
                    Row("1", "L", "W", null),
                    Row(null, ">10", ">10", "too big"),
                    Row("2", "H", null, null),
                    Row(null, "<0", null, "negative"))
                .Range("XYTable", 1, 6, Row("TNo", "Condition", null, null), Row("T1", "H", "R:1"), Row(null, "1", "10"), Row(null, "2", "20"))
                .Range("PBom", 1, 10, Row("Code", "Condition", null, null, null), Row("C1", "H", "1", "2"), Row(null, ">", "a", "b"))
                .Open();
            // Limitation and XYTable get 2 condition columns, and PBom gets 3. XYTable and PBom
            // are given no result column (null).
            var read = Reader(new Dictionary<string, object>(),
                Conditions(Cfg("Limitation", "EerCondition", "LimitationReader", "", "*No", "Condition", "Message"), 2, "Message"),
                Conditions(Cfg("XYTable", "EerCondition", "XYTableReader", "TNo", "*TNo", "Condition"), 2, null),
                Conditions(Cfg("PBom", "EerCondition", "ConfigurableReader", "Code", "*Code", "Condition"), 3, null));

            var limits = Read<LimitationEntity>(read, "Limitation");
            // Each Limitation number gives exactly one condition row, with its Message as the
            // result.
            Assert.Equal(new[] { "L=>10,W=>10 -> Message=too big", "H=<0 -> Message=negative" }, limits.Select(l => Text(l.Condition.Single())));
            var xy = Read<XYTableEntity>(read, "XYTable").Single();
            Assert.Equal("T1", xy.TNo);
            // The header cell "R:1" becomes the result key, and the values 10 and 20 become its
            // results.
            Assert.Equal(new[] { "H=1 -> R:1=10", "H=2 -> R:1=20" }, xy.Condition.Select(Text));
            var pbom = Read<ConfigableEntity>(read, "PBom").Single();
            Assert.Equal(TableType.YLogicTable, pbom.LogicTableType);
            // In the Y table, the values 1 and 2 along PBom's header row each pair with H, giving
            // two conditions with no results.
            Assert.Equal(new[] { "H=1 -> ", "H=2 -> " }, pbom.Condition.Select(Text));
        }

        [Fact]
        public void IdDependRange_GroupsRowsWithinTheOwnerEntities()
        {
            // Owner has IDs on rows 2 and 4, so its entities span rows 2 to 3 and 4 to 5. Owner2
            // starts at row 5, so its entities span rows 6 to 7 and 8 to 9. Mid has its own Key
            // within those owners: p on rows 2 to 3, q on 4 to 5, r on 6, s on 7 and t on 8 to 9.
            new TestWorkbook("EerDepend")
                .Range("Owner", 1, 1, Row("No"), Row("1"), Row(""), Row("2"), Row(""))
                .Range("Detail", 1, 2, Row("Val"), Row("a"), Row("b"), Row("c"), Row("d"))
                .Range("Sub", 1, 3, Row("Key"), Row("x"), Row("y"), Row("z"), Row(""))
                .Range("Owner2", 5, 4, Row("No"), Row("3"), Row(""), Row("4"), Row(""))
                .Range("Both", 1, 5, Row("Val"), Row("a"), Row("b"), Row("c"), Row("d"), Row("e"), Row("f"), Row("g"), Row("h"))
                .Range("Mid", 1, 6, Row("Key"), Row("p"), Row(""), Row("q"), Row(""), Row("r"), Row("s"), Row("t"), Row(""))
                .Range("Leaf", 1, 7, Row("Val"), Row("a"), Row("b"), Row("c"), Row("d"), Row("e"), Row("f"), Row("g"), Row("h"))
                .Range("Low", 5, 8, Row("Val"), Row("a"), Row("b"), Row("c"), Row("d"))
                .Open();
            var detail = Cfg("Detail", "EerDepend", "TitleIdReader", "", "Val");
            var sub = Cfg("Sub", "EerDepend", "TitleIdReader", "", "*Key");
            var both = Cfg("Both", "EerDepend", "TitleIdReader", "", "Val");
            var mid = Cfg("Mid", "EerDepend", "TitleIdReader", "", "*Key");
            var leaf = Cfg("Leaf", "EerDepend", "TitleIdReader", "", "Val");
            var low = Cfg("Low", "EerDepend", "TitleIdReader", "", "Val");
            // Detail and Low have no ID column, so their rows are grouped only by Owner's
            // entities. Sub has its own ID column, *Key.
            detail.RangeFullInfo.IDDependRange = sub.RangeFullInfo.IDDependRange = low.RangeFullInfo.IDDependRange = "Owner";
            both.RangeFullInfo.IDDependRange = mid.RangeFullInfo.IDDependRange = "Owner,Owner2";
            leaf.RangeFullInfo.IDDependRange = "Mid";
            var read = Reader(new Dictionary<string, object>(), detail, sub, both, mid, leaf,
                Cfg("Owner", "EerDepend", "ChangeRecordReader", "", "*No"), Cfg("Owner2", "EerDepend", "ChangeRecordReader", "", "*No"));
            Func<string, IEnumerable<string>> rows = name => Read<TitleCAEntity>(read, name).Select(e => $"{e.Data.Values.First()}:{e.RowRange.X}-{e.RowRange.Y}");

            // Detail takes one entry per Owner entity, valued from the entity's first row: a for
            // rows 2 to 3 and c for rows 4 to 5.
            Assert.Equal(new[] { "a:2-3", "c:4-5" }, rows("Detail"));
            // Sub splits its owner rows by its own keys: x on row 2, y on row 3, and z on rows 4
            // to 5, where row 5 is empty.
            Assert.Equal(new[] { "x:2-2", "y:3-3", "z:4-5" }, rows("Sub"));
            // several owners: the rows of each, also where the owners are read for a range depending on this one
            Assert.Equal(new[] { "a:2-3", "c:4-5", "e:6-7", "g:8-9" }, rows("Both"));
            // Leaf follows Mid's entities, which are themselves grouped within Owner and Owner2,
            // so r and s split rows 6 and 7 into single-row entries.
            Assert.Equal(new[] { "a:2-3", "c:4-5", "e:6-6", "f:7-7", "g:8-9" }, rows("Leaf"));
            // finding the sheet rows leaves the owner rows as they were
            var lowReader = new TitleIdReader(low);
            // The owner rows are handed over directly as points, without reading Owner, so
            // FindEntitySheetRowRange can be called on its own.
            lowReader.SetDependData(new Dictionary<string, object> { { "Owner", new List<Point> { new Point(6, 7), new Point(8, 9) } } });
            lowReader.FindEntitySheetRowRange();
            // A second call gives the same points as the first call and the points handed in.
            Assert.Equal(new[] { new Point(6, 7), new Point(8, 9) }, lowReader.FindEntitySheetRowRange());
        }

        [Fact]
        public void Mistakes_GiveTheirMessages()
        {
            new TestWorkbook("EerMistake").Range("Table", 1, 1, Row("No", "Val"), Row("1", "a")).Open();
            // "Nope" names no reader class, and the Table configuration names an ID column
            // "Number" that matches none of the sheet headers, No and Val.
            var read = Reader(new Dictionary<string, object>(), Cfg("NoClass", "EerMistake", "Nope", "", "*No"),
                Cfg("Table", "EerMistake", "TitleIdReader", "", "*Number", "Val"));

            Assert.Equal("Range Table: no column matches the configured ID column Number.", Message(() => read.GetDataEntity("Table")));
            // The message shows the reader name resolved under the
            // Jalnovik.EDS.ExcelAddIn.Business.Base namespace.
            Assert.Equal("Class not found: Jalnovik.EDS.ExcelAddIn.Business.Base.Nope.", Message(() => read.GetDataEntity("NoClass")));
            // A new reader whose Table configuration has no "*" ID column and no IDDependRange.
            read = Reader(new Dictionary<string, object>(), Cfg("Table", "EerMistake", "TitleIdReader", "", "Val"));
            Assert.Equal("Range Table has neither an ID column nor a range it depends on, so it cannot be read.", Message(() => read.GetDataEntity("Table")));
        }
    }
}

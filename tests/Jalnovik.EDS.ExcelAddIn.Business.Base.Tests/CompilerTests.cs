using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Small workbooks read and compiled by the example's SampleCompiler, then compiled to a DLL and run.
    /// </summary>
    [Collection("Excel")]
    public class CompilerTests
    {
        /// <summary>
        /// Every range is on sheet "Ct". An empty members string gives one empty member name.
        /// </summary>
        private static EpdRangeInfoDto Cfg(string name, string reader, string members, params string[] columns)
        {
            return Members(Config(name, "Ct", reader, columns), members.Split(','));
        }

        private static List<EpdRangeInfoDto> Parameters(TestWorkbook book, params EpdRangeInfoDto[] more)
        {
            // Qty has no Type, so the "Qty:Number" definition types it. The ID 3 row has no name
            // and is left out. L must lie in [100,5000], and H is one of 100, 200, 300.
            book.Range("Input", 1, 1, Row("ID", "Name", "Values", "Type", "Default"), Row("1", "L", "[100,5000]", "Number", "1000"),
                    Row("2", "H", "100,200,300", "Number", "200"), Row("10001", "Qty", null, null, "1"), Row("3", null, null, "Number", "5"))
                .Range("Internal", 1, 7, Row("ID", "Name", "Type"), Row("20001", "Area", "Number"), Row("20002", "Ratio", "Number"))
                .Open();
            return new[]
            {
                Cfg("Input", "InputParameterReader", "ID,PropertyName,ValueList", "*ID", "PropertyName:Name", "ValueList:Values", "Type", "Default"),
                Cfg("Internal", "InternalParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name", "Type")
            }.Concat(more).ToList();
        }

        [Fact]
        public void Parameters_BecomePropertiesWithRangeChecksDefaultsAndTheDump()
        {
            using (var state = new CompileState("Qty:Number"))
            {
                List<ErrorInformation> errors;
                CRunItemBase item;
                var vb = state.Run(Parameters(new TestWorkbook("Ct")), out errors, out item);

                Assert.Empty(errors);
                Assert.Contains("Public Property Qty As Double?", vb); // typed by the platform
                Assert.Contains("Public __Lisset As Boolean = False", vb);
                Assert.Contains("Function IsHInRange(ByVal val As Double?) As Boolean", vb);
                Assert.Contains("Overrides Sub Initialize()\nL = 1000\nH = 200\nQty = 1\nEnd Sub", vb.Replace("\r", ""));
                Assert.Contains("ParamOrders(\"Qty\")=10001", vb);
                Assert.DoesNotContain("(\"\")", vb); // the row without a name is left out
                Assert.Contains("Bom.InternalParamList.Add(\"Area\", _ValueToString(Function() Area))", vb);
                var notInRange = new List<string>();
                item.ParameterNotInRange += (name, value) => notInRange.Add(name + "=" + value);
                item.Initialize();
                // L=6000 is outside [100,5000]. H "_" is reported twice, as "NA" and as "_".
                // Ordinal sort keeps the expected order fixed.
                item.SetInputParameter(new Dictionary<string, string> { { "L", "6000" }, { "H", "_" }, { "Qty", "2" } });
                Assert.Equal(new[] { "H=NA", "H=_", "L=6000" }, notInRange.OrderBy(s => s, System.StringComparer.Ordinal));
                Assert.False(item.Bom.IsStandard);
                Assert.Equal(2.0, CompileState.Get(item, "Qty"));
                item.SetParaValueShow();
                // Area is never computed, so the dump shows "_".
                Assert.Equal("6000", item.Bom.InputParamList["L"]);
                Assert.Equal("_", item.Bom.InternalParamList["Area"]);
            }
        }

        [Fact]
        public void Limitations_BecomeCheckLimitationOverTheRowsAndALongTableIsSplit()
        {
            var rows = new List<string[]> { Row("No", "Condition", null, "Message"), Row("1", "L", "H", null), Row(null, "(4000,$]", "100", "too long") };
            rows.Add(Row("2", "L", null, null));
            // Values 10 through 1020 in steps of 10. At 102 rows the table is split, giving
            // CheckLimitation2_100 and CheckLimitation2_200.
            rows.AddRange(Enumerable.Range(1, 102).Select(i => Row(null, (i * 10).ToString(), null, "bad " + i)));
            using (var state = new CompileState("Qty:Number"))
            {
                // The second table's XLogic and SingleColumnConditionValue ranges get one row for
                // each row after the first three.
                var book = new TestWorkbook("Ct").Range("XLogic_1", 11, 2, Row(null, null, null), Row("")).Range("SingleColumnConditionValue_1", 11, 2, Row(null, null), Row(""))
                    .Range("XLogic_2", 13, 2, rows.Skip(3).Select(r => Row(null, null, null)).ToArray())
                    .Range("SingleColumnConditionValue_2", 13, 2, rows.Skip(3).Select(r => new string[1]).ToArray()).Range("Limitation", 10, 1, rows.ToArray());
                List<ErrorInformation> errors;
                CRunItemBase item;
                var vb = state.Run(Parameters(book, Conditions(Cfg("Limitation", "LimitationReader", "", "*No", "Condition", "Message"), 2, "Message")), out errors, out item);

                Assert.Empty(errors);
                Assert.Contains("Return CheckLimitation1()  OrElse  CheckLimitation2()", vb);
                Assert.Contains("Function CheckLimitation2_100(ByRef ret As Boolean)", vb);
                Assert.Contains("Function CheckLimitation2_200(ByRef ret As Boolean)", vb);
                // L=4500 with H=100 meets table 1. L=1020 is row 102 of table 2. L=1025 with H=200
                // meets neither.
                foreach (var c in new[] { "L=4500 H=100 True", "L=4500 H=200 False", "L=1020 H=200 True", "L=1025 H=200 False" })
                {
                    item.SetInputParameter(c.Split(' ').Take(2).ToDictionary(p => p.Split('=')[0], p => p.Split('=')[1]));
                    Assert.Equal(c.EndsWith("True"), item.CheckLimitation());
                }
            }
        }

        [Fact]
        public void XYTablesAndAScript_RunInComputeInternalParameter()
        {
            var book = new TestWorkbook("Ct").Name("XLogic_T1", 11, 2, 3, 3).Name("SingleColumnConditionValue_T1", 11, 2, 3, 2)
                .Name("XLogic_T2", 14, 2, 2, 3).Name("SingleColumnConditionValue_T2", 14, 2, 2, 2)
                .Range("XYTable", 10, 1, Row("TNo", "Condition", null, null), Row("T1", "H", "R:1"), Row(null, "100", "0.5"), Row(null, "200", "0.8"), Row("T2", "L", "R:1"), Row(null, "1000", "1"))
                .Range("Script", 10, 6, Row("Script"), Row("Area = L * H"), Row("Ratio = Area * CDbl(DataDictionary(\"T1\")(1)(1).Value)"));
            using (var state = new CompileState("Qty:Number"))
            {
                List<ErrorInformation> errors;
                CRunItemBase item;
                var vb = state.Run(Parameters(book, Conditions(Cfg("XYTable", "XYTableReader", "TNo", "*TNo", "Condition"), 2), Cfg("Script", "FormulaScriptReader", "Text", "*Text:Script")), out errors, out item);

                Assert.Empty(errors);
                Assert.Contains("Public Sub XYTableFunction()\nAssignXYTableT1r11c13()\nAssignXYTableT2r14c15()\nEnd Sub", vb.Replace("\r", ""));
                Assert.Contains("Public Overrides Sub ComputeInternalParameter()\nXYTableFunction()\nFormulaScript()\nEnd Sub", vb.Replace("\r", ""));
                item.SetInputParameter(new Dictionary<string, string> { { "L", "1000" }, { "H", "200" }, { "Qty", "1" } });
                item.ComputeInternalParameter();
                Assert.Equal(new[] { "T1: H=100 R:1=0.5 | H=200 R:1=0.8", "T2: L=1000 R:1=1" }, item.DataDictionary.Select(t => t.Key + ": " + string.Join(" | ", t.Value.Select(r => string.Join(" ", r.Select(c => c.Key + "=" + c.Value))))));
                // Area = 1000 * 200 = 200000. DataDictionary("T1")(1)(1) is the H=200 row's R:1
                // cell, 0.8, so Ratio = 200000 * 0.8 = 160000.
                Assert.Equal(160000.0, CompileState.Get(item, "Ratio"));
            }
        }

        [Fact]
        public void CheckInputParaRange_AnOutOfRangeParameterBeforeTheLastMakesTheBomNonStandard()
        {
            using (var state = new CompileState("Qty:Number"))
            {
                List<ErrorInformation> errors;
                CRunItemBase item;
                var vb = state.Run(Parameters(new TestWorkbook("Ct")), out errors, out item);

                // Each check ANDs into ParaInRange, so any failure keeps it False.
                Assert.Contains("ParaInRange=True\nParaInRange=IsLInRange(L) And ParaInRange\nParaInRange=IsHInRange(H) And ParaInRange", vb.Replace("\r", ""));
                item.SetInputParameter(new Dictionary<string, string> { { "L", "1000" }, { "H", "200" }, { "Qty", "2" } });
                Assert.True(item.Bom.IsStandard);
                // L=6000 is outside [100,5000] even though H, the last parameter checked, is in
                // range.
                item.SetInputParameter(new Dictionary<string, string> { { "L", "6000" }, { "H", "200" }, { "Qty", "2" } });
                Assert.False(item.Bom.IsStandard); // the last assignment alone made it True
            }
        }
    }
}

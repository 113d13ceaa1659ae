/*
 * Checks end to end that formula rows typed into a small test workbook compile to the expected VB
 * and to a runnable item type. Compile lays out the Input, Internal, Formula, per-table logic and
 * optional PropFormula ranges, opens the book and compiles it through the shared CompileState. It
 * then normalises the VB text and keeps the resulting item type in itemType. Run creates that
 * type, feeds it inputs and reads back its members, so each test must call Compile before Run.
 * xUnit builds a new instance for each test and calls Dispose afterwards, which releases the
 * CompileState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Formula rows compiled by the example's SampleCompiler from small workbooks: the parameters L, W (Number),
    /// Floors (3DNumber) and the internal parameters below; the Formula range is Name | Condition x2 | Formula,
    /// the PropFormula range Name | Formula. Each test checks the VB that comes out and that it compiles.
    /// </summary>
    [Collection("Excel")]
    public class FormulaCompileTests : IDisposable
    {
        /// <summary>
        /// Each "Name:Type" pair becomes one row of the Internal range, with IDs counting up from
        /// 10, so Len is 10 and Top is 19.
        /// </summary>
        private static readonly string[] Internals = { "Len:Number", "Area:Number", "Kind:Text", "Cnt:Number", "H:Number", "D:Number",
            "Gap:Number", "Note:Text", "Depth:3DNumber", "Top:3DNumber" };

        private readonly CompileState state = new CompileState();
        /// <summary>
        /// Set by the last successful Compile and read by Run.
        /// </summary>
        private Type itemType;

        public void Dispose()
        {
            state.Dispose();
        }

        [Fact]
        public void PlainRows_EachGetAnAssignFunctionCalledByFormulaAndComputeInternalParameter()
        {
            var vb = Compile(Row("Len", null, null, "L*2+W"), Row("Kind", null, null, "\"K\" & L"));

            // Each plain row becomes an Assign function that sets the value through a SetValue
            // lambda and returns the parameter's isset flag. Formula calls it only when the
            // parameter was not supplied as input.
            Assert.Contains("Function AssignLen_#() As Boolean\nSetValue(Me.__Len, Me.__Lenisset,Function() L*2+W,\"Len\")\nReturn Me.__Lenisset\nEnd Function", vb);
            Assert.Contains("SetValue(Me.__Kind, Me.__Kindisset,Function() \"K\" &  L,\"Kind\")", vb);
            Assert.Contains("Public Sub Formula()\nIf (IsNotInputParameter(\"Len\")) Then\nMe.__Lenisset=AssignLen_#()\nEnd If\nIf (IsNotInputParameter(\"Kind\")) Then", vb);
            Assert.Contains("Public Overrides Sub ComputeInternalParameter()\nFormula()\nEnd Sub", vb);
        }

        [Fact]
        public void ConditionRows_BecomeIfElseIfOverTheirConditionColumns()
        {
            // The name row lists the condition parameters L and W, and each following row gives
            // one interval per column. An "X" cell adds no check, so the second branch tests only
            // L.
            var vb = Compile(
                Row("Area", "L", "W", null), Row(null, "(1,$]", "[0,5)", "L*W"), Row(null, "[0,1]", "X", "W"), Row(null, "ELSE", "ELSE", "NA"),
                Row("Kind", "L", null, null), Row(null, "(1,$]", null, "\"big\""), Row(null, "ELSE", null, "\"small\""));

            // The ELSE row becomes a check that every condition parameter is in its own range, and
            // NA assigns Nothing. When no branch matches, the function raises
            // OnParameterChangedHandler and returns False.
            Assert.Contains("Function AssignArea_#() As Boolean\nIf (((L > 1)) AndAlso ((W >= 0) AndAlso (W < 5))) Then\nSetValue(Me.__Area, Me.__Areaisset,Function() L*W,\"Area\")\n"
                + "Return Me.__Areaisset\nElseIf (((L >= 0) AndAlso (L <= 1))) Then\nSetValue(Me.__Area, Me.__Areaisset,Function() W,\"Area\")\nReturn Me.__Areaisset\n"
                + "ElseIf (((IsLInRange(L))) AndAlso ((IsWInRange(W)))) Then\nSetValue(Me.__Area, Me.__Areaisset,Function() Nothing,\"Area\")\nReturn Me.__Areaisset\nEnd If\n"
                + "OnParameterChangedHandler(\"Area\", \"_\")\nReturn False\nEnd Function", vb);
            // a table using one of the two condition columns keeps its ELSE row
            Assert.Contains("If (((L > 1))) Then\nSetValue(Me.__Kind, Me.__Kindisset,Function() \"big\",\"Kind\")\nReturn Me.__Kindisset\n"
                + "ElseIf (((IsLInRange(L)))) Then\nSetValue(Me.__Kind, Me.__Kindisset,Function() \"small\",\"Kind\")", vb);
        }

        [Fact]
        public void DoWhileRows_LoopOverTheRowsUpToLoop()
        {
            // The rows between "#DO WHILE" and "#LOOP" repeat while the condition holds. The
            // condition itself is stored in a generated DoWhile property, and tempLevel counts the
            // passes.
            var vb = Compile(Row("Cnt", null, null, "0"), Row("#DO WHILE", null, null, "Cnt < 3"), Row("Cnt", null, null, "Cnt + 1"), Row("#LOOP", null, null, null));

            Assert.Contains("Public Property DoWhile_# As Boolean?", vb);
            Assert.Contains("Function AssignDoWhile_#_#() As Boolean\nSetValue(Me.__DoWhile_#, Me.__DoWhile_#isset,Function() Cnt < 3,\"DoWhile_#\")", vb);
            Assert.Contains("Dim tempLevel# As Int32\nDo While (AssignDoWhile_#_#() AndAlso DoWhile_#)\ntempLevel# = tempLevel# + 1\n", vb);
            Assert.Contains("Exit Do\nEnd If\nIf (IsNotInputParameter(\"Cnt\")) Then\nMe.__Cntisset=AssignCnt_#()\nEnd If\nLoop\n"
                + "TriggerRuntimeErrorEvent(New Jalnovik.EDS.ExcelAddIn.FunctionLibrary.FunctionErrorEventArgs(\"End Loop!\"))", vb);
            // Starting at 0, Cnt is raised to 1, 2 and then 3, at which point Cnt < 3 fails and
            // the loop ends with Cnt at 3.
            Assert.Equal(3.0, Run(null)["Cnt"]);
        }

        [Fact]
        public void GetValuesFromGLRows_NameTheColumnOfEachParameter()
        {
            var vb = Compile(Row("#H,D", null, null, "GetValuesFromGL(\"T1\",\"h\")"), Row("#Gap", null, null, "GetValuesFromGL(\"T2\",\"g\")"),
                Row("#Len", null, null, "GetValuesFromGL(\"T3\", \"l\")"));

            // A '#' row calls GetValuesFromGL directly in Formula with a "Parameter<column" list.
            // For "#H,D" only H has a column given ("h"), so D is mapped to D, and the space after
            // the comma in the T3 call is dropped.
            Assert.Contains("Public Sub Formula()\nGetValuesFromGL(\"T1\",\"H<h,D<D\")\nGetValuesFromGL(\"T2\",\"Gap<g\")\nGetValuesFromGL(\"T3\",\"Len<l\")\nSetParaValueShow()\nEnd Sub", vb);
        }

        [Fact]
        public void PropFormulaRows_FillPartPropAssignDicWithTheParameterText()
        {
            var vb = Compile(new[] { Row("Len", null, null, "L*2") }, Row("PartPropAssignDic(\"P\")", "W"), Row("PartPropAssignDic(\"Q\")", "Len"));

            // Before each property is assigned, a parameter that is still unset is reported to
            // Bom.SetStandard, and the parameter's value is then stored as text.
            Assert.Contains("If (Not(Me.__Wisset)) Then\nBom.SetStandard(false,USE_UNSTANDARD_PARAMTER,\"W\")\nEnd If\nPartPropAssignDic(\"P\")=GetParameterValueStr(W)\n"
                + "If (Not(Me.__Lenisset)) Then\nBom.SetStandard(false,USE_UNSTANDARD_PARAMTER,\"Len\")\nEnd If\nPartPropAssignDic(\"Q\")=GetParameterValueStr(Len)\nSetParaValueShow()\nEnd Sub", vb);
            // With the default inputs L=2 and W=3, P takes W, which is 3, and Q takes Len = L*2,
            // which is 4.
            Assert.Equal("P:3,Q:4", Run(null)["PartPropAssignDic"]);
        }

        [Fact]
        public void ThreeDRows_LoopOverTheElementsOfTheirConditionParameters()
        {
            // Floors is a 3-D parameter, so Depth is computed element by element in a For loop
            // over the array length. The ELSE row with "_" becomes Continue For, leaving that
            // element unassigned.
            var vb = Compile(Row("Depth", "Floors", null, null), Row(null, "[0,3)", null, "Floors(index) * 2"), Row(null, "ELSE", null, "_"),
                Row("Top", null, null, "Floors"));

            Assert.Contains("Function AssignDepth_#() As Boolean\nSetCurArrayLength(Floors)\nDim result As Boolean()\nRedim result(CurArrayLength - 1)\n"
                + "Redim Depth(CurArrayLength - 1)\nDim index As Integer\nFor index=0 To CurArrayLength - 1\n"
                + "If (((GetArray(Floors,index) >= 0) AndAlso (GetArray(Floors,index) < 3))) Then\n"
                + "SetValue(Me.Depth(index), Me.__Depthisset,Function() Floors(index) * 2,\"Depth(index)\")\nAssigmentValue(result(index),True)\n"
                + "ElseIf (((IsFloorsInRange(GetArray(Floors,index))))) Then\nContinue For\nEnd If\nNext", vb);
            // Depth counts as set only if every element's result is True.
            Assert.Contains("__Depthisset=Not( IsContain(result, False) )\nOnParameterChangedHandler(\"Depth\", \"_\")\nReturn Not( IsContain(result, False) )", vb);
            Assert.Contains("SetValue(Me.__Top, Me.__Topisset,Function() Floors,\"Top\")", vb);
        }

        [Fact]
        public void MathMLCells_BecomeExpressions()
        {
            var vb = Compile(Row("Gap", null, null, "<math><mfrac><mi>L</mi><mn>2</mn></mfrac></math>"),
                Row("Len", null, null, "<math xmlns=\"http://www.w3.org/1998/Math/MathML\"><msqrt><mi>W</mi></msqrt><mo>+</mo><mn>1</mn></math>"));

            // mfrac becomes a parenthesised division.
            Assert.Contains("Function() (L)/(2),\"Gap\")", vb);
            // msqrt becomes Math.Sqrt, and the MathML namespace attribute on the root is accepted.
            Assert.Contains("Function() Math.Sqrt(W)+1,\"Len\")", vb);
            // With W=4 the value is Math.Sqrt(4)+1, which is 3.
            Assert.Equal(3.0, Run("L=2,W=4")["Len"]);
        }

        [Fact]
        public void Mistakes_StopTheCompileWithTheirMessages()
        {
            // Size is neither an input nor an internal parameter. The second case names a
            // parameter but leaves its formula cell empty.
            Assert.Equal("The variable Size is used but not declared.", Message(() => Compile(Row("Size", null, null, "L"))));
            Assert.Equal("The variable Area of the formula range is not assigned a value.", Message(() => Compile(Row("Area", null, null, null))));
        }

        /// <summary>
        /// A table whose first row is ELSE opens its If with it; one whose rows are all half ELSE has no If; no formula list compiles to nothing.
        /// </summary>
        [Fact]
        public void ElseFirstAndUncomputableTables_Compile()
        {
            // Area's only row is ELSE, yet it still opens the If. Len's single row is ELSE in L
            // but an interval in W, which leaves no computable branch.
            var vb = Compile(Row("Area", "L", null, null), Row(null, "ELSE", null, "L*W"), Row("Len", "L", "W", null), Row(null, "ELSE", "[0,5)", "W"));

            Assert.Contains("Function AssignArea_#() As Boolean\nIf (((IsLInRange(L)))) Then\nSetValue(Me.__Area, Me.__Areaisset,Function() L*W,\"Area\")", vb);
            Assert.Contains("Function AssignLen_#() As Boolean\nOnParameterChangedHandler(\"Len\", \"_\")\nReturn False\nEnd Function", vb);
            // With L=2 and W=3, the ELSE test on L passes, so Area = 2*3 = 6.
            Assert.Equal(6.0, Run(null)["Area"]);
            // Compiling with null arguments and an empty range info into an empty class still
            // reports success.
            Assert.True(new CompileForFormula(null, new EpdRangeInfoDto(), null).Compile(new VBClass()));
        }

        /// <summary>
        /// A 3-D table of over a hundred rows is split into functions of a hundred; a row that matches ends the search.
        /// </summary>
        [Fact]
        public void ThreeDTableOfOverAHundredRows_StopsAtTheRowThatMatches()
        {
            // There are 101 interval rows [i,i+1), each giving i+1, followed by an ELSE row that
            // gives 0.
            Compile(new[] { Row("Depth", "Floors", null, null) }.Concat(Enumerable.Range(0, 101).Select(i => Row(null, "[" + i + "," + (i + 1) + ")", null, (i + 1).ToString())))
                .Concat(new[] { Row(null, "ELSE", null, "0") }).ToArray());

            // 0.5 falls in [0,1) and gives 1, and 1.5 falls in [1,2) and gives 2. 100.5 falls in
            // [100,101), the 101st interval, which lies beyond the first hundred rows, and gives
            // 101.
            Assert.Equal("1;2;101", Run("L=2,W=3,Floors=0.5;1.5;100.5")["Depth"]);
        }

        /// <summary>
        /// NA sets Nothing, "_" leaves the parameter unset, a 3-D row computes element by element.
        /// </summary>
        [Fact]
        public void Rules_NAIsNothingUnderscoreIsUnsetThreeDPerElement()
        {
            Compile(Row("Area", "L", null, null), Row(null, "(1,$]", null, "L*W"), Row(null, "ELSE", null, "NA"), Row("Note", null, null, "_"),
                Row("Depth", "Floors", null, null), Row(null, "[0,3)", null, "Floors(index) * 2"), Row(null, "ELSE", null, "_"));

            // With L=2, L > 1 gives Area 6, and Note stays Nothing with its flag False. For Floors
            // 1, 2 and 5, the first two are in [0,3) and give 2 and 4, while 5 reaches the "_"
            // ELSE and shows as NA.
            var item = Run("L=2,W=3,Floors=1;2;5");
            Assert.Equal(new object[] { 6.0, null, false, "2;4;NA" }, new[] { item["Area"], item["Note"], item["__Noteisset"], item["Depth"] });
            // With L=0 the ELSE row's NA applies, so Area is Nothing but marked set.
            item = Run("L=0,W=3,Floors=1");
            Assert.Equal(new object[] { null, true, "2" }, new[] { item["Area"], item["__Areaisset"], item["Depth"] });
        }

        /// <summary>
        /// Reads and compiles the workbook; returns the VB's non-blank lines trimmed, '#' for the numbers the compiler appends to names.
        /// </summary>
        private string Compile(params string[][] formula)
        {
            // Compiles with no PropFormula range.
            return Compile(formula, new string[0][]);
        }

        private string Compile(string[][] formula, params string[][] propFormula)
        {
            // Input fills columns 1 to 3 and Internal starts at column 4. Formula starts at column
            // 8, putting its condition cells at columns 9 and 10, and PropFormula starts at column
            // 13.
            var book = new TestWorkbook("Fc")
                .Range("Input", 1, 1, Row("ID", "Name", "Type"), Row("1", "L", "Number"), Row("2", "W", "Number"), Row("3", "Floors", "3DNumber"))
                .Range("Internal", 1, 4, new[] { Row("ID", "Name", "Type") }.Concat(Internals.Select((p, i) => Row((10 + i).ToString(), p.Split(':')[0], p.Split(':')[1]))).ToArray());
            var ranges = new List<EpdRangeInfoDto> { Cfg("Input", "InputParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name", "Type"),
                Cfg("Internal", "InternalParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name", "Type") };
            for (int i = 0; i < formula.Length; i++)
            {
                // each condition table: its rows up to the next name, from the name row's first condition cell
                int rows = formula.Skip(i + 1).TakeWhile(r => r[0] == null).Count() + 1;
                if (formula[i][0] != null && formula[i][1] != null)
                {
                    // Formula row i sits on sheet row i+2 because of the header row, so both logic
                    // ranges start at the name row's first condition cell and span the table's
                    // rows. Only a name row with a condition in its first condition cell gets
                    // these ranges.
                    book.Range("XLogic_" + formula[i][0], i + 2, 9, new[] { new string[3] }.Concat(Enumerable.Repeat(Row(""), rows - 1)).ToArray())
                        .Range("SingleColumnConditionValue_" + formula[i][0], i + 2, 9, new[] { new string[2] }.Concat(Enumerable.Repeat(Row(""), rows - 1)).ToArray());
                }
            }
            // after the logic-table names, whose blank cells would overwrite it
            book.Range("Formula", 1, 8, new[] { Row("Name", "Condition", null, "Formula") }.Concat(formula).ToArray());
            var formulaConfig = Cfg("Formula", "FormulaReader", "PropertyName", "*PropertyName:Name", "Condition", "Formula");
            formulaConfig.RangeFullInfo.DataDependRangeList = "Input";
            ranges.Add(Conditions(formulaConfig, 2, "Formula"));
            if (propFormula.Length > 0)
            {
                book.Range("PropFormula", 1, 13, new[] { Row("Name", "Formula") }.Concat(propFormula).ToArray());
                ranges.Add(Cfg("PropFormula", "PropFormulaReader", "PropertyName,FormulaDetailLinkupValue", "*PropertyName:Name", "FormulaDetailLinkupValue:Formula"));
            }
            book.Open();
            List<ErrorInformation> errors;
            CRunItemBase item;
            // Returns the generated VB and fills the error list and the compiled item.
            var vb = state.Run(ranges, out errors, out item);
            // Projecting each error to its message and code line makes a failing assertion show
            // what went wrong and where.
            Assert.Empty(errors.Select(e => e.Message + ": " + e.CodeLine));
            itemType = item.GetType();
            // Lines are split on both CR and LF, trimmed, and blank ones dropped. Digits after
            // Assign…, DoWhile or tempLevel, with an optional underscore, become '#', so
            // "AssignDoWhile_3_4" reads "AssignDoWhile_#_#" and "tempLevel5" reads "tempLevel#".
            return Regex.Replace(string.Join("\n", vb.Split('\r', '\n').Select(l => l.Trim()).Where(l => l.Length > 0)), @"(?<=(Assign\w*|DoWhile|tempLevel)_?)\d+", "#");
        }

        private static EpdRangeInfoDto Cfg(string name, string reader, string members, params string[] columns)
        {
            return Members(Config(name, "Fc", reader, columns), members.Split(','));
        }

        /// <summary>
        /// Runs the compiled item on "name=value,..." inputs; returns its public properties and fields (3-D ones and
        /// PartPropAssignDic as text).
        /// </summary>
        private Dictionary<string, object> Run(string input)
        {
            // Needs a Compile call in the same test first; otherwise itemType is null.
            var item = (CRunItemBase)Activator.CreateInstance(itemType);
            // Without input, L=2 and W=3 are used. Each pair is split at '=', and a 3-D value such
            // as "1;2;5" is passed on as text.
            item.SetInputParameter((input ?? "L=2,W=3").Split(',').ToDictionary(p => p.Split('=')[0], p => p.Split('=')[1]));
            item.ComputeInternalParameter();
            // Properties and fields are merged into one map. A double?[] value is joined with ';',
            // with NA for Nothing, so {2, 4, Nothing} gives "2;4;NA", and PartPropAssignDic is
            // written as "key:value" pairs joined with ','.
            return item.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(item, null)))
                .Concat(item.GetType().GetFields().Select(f => new KeyValuePair<string, object>(f.Name, f.GetValue(item))))
                .ToDictionary(p => p.Key, p => p.Value is double?[] ? string.Join(";", ((double?[])p.Value).Select(v => v == null ? "NA" : v.ToString()))
                    : p.Key == "PartPropAssignDic" ? string.Join(",", item.PartPropAssignDic.Select(d => d.Key + ":" + d.Value)) : p.Value);
        }

        private static string Message(Action action)
        {
            var e = Record.Exception(action);
            // If the failure arrives wrapped in a TargetInvocationException, the inner exception's
            // message is returned, so tests compare the compiler's own text.
            return (e is TargetInvocationException ? e.InnerException : e).Message;
        }
    }
}

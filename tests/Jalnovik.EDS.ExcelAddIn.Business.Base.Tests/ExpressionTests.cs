/*
 * Tests the expression and code-model pieces without opening a workbook. It covers value-range
 * texts turned into VB range checks, the parameter names pulled from formulas, list and 3-D calls
 * rewritten with lambdas, a VB class built by hand, and serialisation round trips. Lines and
 * InRangeFunction are shared helpers that normalise generated code and build a one-variable class.
 * SystemOption.CheckExpTypeAndFormat is static state, so the test that sets it restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Jalnovik.EDS.ExcelAddIn.Commons.Config;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Xunit;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// The jobs that need no workbook: value ranges, formula variables, lambda rewriting, the VB code model, serialisation.
    /// </summary>
    public class ExpressionTests
    {
        /// <summary>
        /// The code's lines without indentation or blank lines.
        /// </summary>
        private static string Lines(string code)
        {
            // Whitespace on either side of each newline collapses to one "\n", including the "\r"
            // of a CRLF, so "A  \r\n\r\n   B" becomes "A\nB".
            return Regex.Replace(code, @"\s*\n\s*", "\n");
        }

        /// <summary>
        /// Builds a class holding one nullable Double variable, Height, with the given value-range
        /// text, generates its IsHeightInRange function and returns the whole class's VB.
        /// </summary>
        private static string InRangeFunction(string valueRange)
        {
            var classObj = new VBClass();
            var variable = new VBVariable("Height", new NullableNumberDataType());
            // ValueRangeText is assigned through reflection by property name, before
            // GenInValueRangeFunction reads it.
            typeof(VBVariable).GetProperty("ValueRangeText").SetValue(variable, valueRange);
            variable.GenInValueRangeFunction(classObj);
            return classObj.GenCode();
        }

        [Fact]
        public void ValueRangeBecomesInRangeFunction()
        {
            // The items are traced in order: "[1,5)" becomes val >= 1 AndAlso val < 5, "7" becomes
            // Equal(val,7) and "NA" accepts Nothing, and the three alternatives are joined with
            // OrElse.
            var code = InRangeFunction("[1,5),7,NA");
            Assert.Contains("Function IsHeightInRange(ByVal val As Double?) As Boolean", code);
            Assert.Contains("If (((val >= 1) AndAlso (val < 5)) OrElse (Equal(val,7)) OrElse (val is Nothing)) Then", code);
            Assert.Contains("NotifyNotInRange(\"Height\"", code);
        }

        [Fact]
        public void ValueRangeItemsOfEachKind()
        {
            // "X" lifts the limit; an open end '$' drops its bound; "/step" makes a stepped interval
            Assert.DoesNotContain("NotifyNotInRange", InRangeFunction("X"));
            // With the upper end given as '$', only the exclusive lower bound of "(3,$]" is left
            // to check.
            Assert.Contains("If ((val > 3)) Then", InRangeFunction("(3,$]"));
            // A stepped interval is not expanded into comparisons; it is handed to IsInRatRange as
            // text rebuilt at run time from the bounds 1 and 9 and the step 2.
            Assert.Contains("IsInRatRange(val,\"[\" + _ValueToString(Function() 1) + \",\" + _ValueToString(Function() 9)+ \"]/\" + _ValueToString(Function() 2))", InRangeFunction("[1,9]/2"));
        }

        [Fact]
        public void MalformedIntervalGivesItsError()
        {
            // The second item "[1,5" has no closing bracket, and the exception message names both
            // the variable and that item.
            var e = Assert.Throws<Exception>(() => InRangeFunction("7,[1,5"));
            Assert.Contains("Height", e.Message);
            Assert.Contains("[1,5", e.Message);
        }

        [Fact]
        public void FormulaVariablesAreListed()
        {
            // functions, member owners, keywords and repeats are left out
            Assert.Equal(new[] { "A", "Width", "B" }, new ExpressionTokenizer("A + Width*2 > Max(B, 3) + A + TRUE").GetParameters());
            var helper = new ParseExpressionHelper();
            // Only names marked with '@' are returned, in order, with dotted names kept whole;
            // plain numbers such as 1 and 5 are skipped.
            Assert.Equal(new[] { "Door.Weight", "Width" }, helper.GetConfigParameters("[1,@Door.Weight],@Width,5"));
            // With the flag on, bare names in a plain expression are returned as well; the flag is
            // static, so it goes back to false even if the assertion fails.
            SystemOption.CheckExpTypeAndFormat = true;
            try
            {
                Assert.Equal(new[] { "Width", "Depth" }, helper.GetConfigParameters("Width*Depth"));
            }
            finally
            {
                SystemOption.CheckExpTypeAndFormat = false;
            }
        }

        [Fact]
        public void ConditionUsingAssignedVariableChecksItsFlag()
        {
            var classObj = new VBClass();
            // IsGenAssignFlag with GenAssignFlagProperty adds the __Widthisset flag that the
            // compiled guard below reads.
            var width = new VBVariable("Width", new NullableNumberDataType()) { IsGenAssignFlag = true };
            width.GenAssignFlagProperty(classObj);
            var depth = new VBVariable("Depth", new NullableNumberDataType());
            // Both variables are used, but only Width is in CheckReferenceParamList, so only Width
            // gets a guard that returns False while its flag is unset.
            var compile = new FormulaTableSpecialCompile(new CompileResult())
            {
                UsingVariableList = new List<VBVariable> { width, depth },
                CheckReferenceParamList = new List<VBVariable> { width }
            };
            var body = new VBCompoundStatement();
            compile.Compile(body, null);
            Assert.Equal("If (Not((Me.__Widthisset))) Then\nReturn False\nEnd If\n", Lines(body.GenCode()));
        }

        [Fact]
        public void ListAndThreeDFunctionsGetTheirLambdas()
        {
            var analyze = new FormulaSpecialAnalyze { ClassObject = new VBClass(), VariableType = new NullableNumberDataType(), ReturnType = new NullableNumberDataType() };
            // The lambda's parameters depend on the function: LISTFIND gets ITEM,INDEX,
            // LISTFINDROWS adds COLUMN, and CALCULATE3D gets PARA,INDEX. Text outside the call,
            // such as "+ 1", is kept.
            Assert.Equal("LISTFIND(DoorList,Function(ITEM,INDEX) ITEM > 3)", analyze.Parse("LISTFIND(DoorList, ITEM > 3)"));
            Assert.Equal("LISTFINDROWS(T,Function(ITEM,INDEX,COLUMN) ITEM = 1)", analyze.Parse("LISTFINDROWS(T, ITEM = 1)"));
            Assert.Equal("CALCULATE3D(Width,Function(PARA,INDEX) PARA * 2) + 1", analyze.Parse("CALCULATE3D(Width, PARA * 2) + 1"));
            // An expression with none of these functions comes back unchanged.
            Assert.Equal("Width * 2", analyze.Parse("Width * 2"));
        }

        [Fact]
        public void CodeModelEmitsVB()
        {
            var classObj = new VBClass { Name = "Door", BaseClass = "CRunItemBase" };
            classObj.AddUsing("Jalnovik.EDS.ExcelAddIn.Business.RunItemBase");
            new VBVariable("Width", new NullableNumberDataType()).GenProperty(classObj);
            var function = new VBFunction("Pick") { ReturnType = new IntegerDataType() };
            var branch = new VBIf { LogicExpression = new VBLogicTextFactor("Width > 3") };
            branch.AddStatement(new VBReturnStatement("1"));
            var elseIf = new VBElseIf { LogicExpression = new VBLogicTextFactor("Width > 1") };
            elseIf.AddStatement(new VBReturnStatement("2"));
            branch.AddElseIf(elseIf);
            function.AddStatement(branch);
            function.AddStatement(new VBReturnStatement("0"));
            // Statements are emitted in the order they were added, so the If/ElseIf block comes
            // before the final Return 0.
            classObj.AddFucntion(function);
            var code = Lines(classObj.GenCode());
            // The Microsoft.VisualBasic import is emitted ahead of the added using, and the base
            // class appears as ": Inherits" on the line after the class header.
            Assert.StartsWith("Imports Microsoft.VisualBasic\nImports Jalnovik.EDS.ExcelAddIn.Business.RunItemBase\nPublic Class Door\n: Inherits CRunItemBase\n", code);
            Assert.Contains("Public Property Width As Double?", code);
            Assert.Contains("Function Pick() As Integer\nIf (Width > 3) Then\nReturn 1\nElseIf (Width > 1) Then\nReturn 2\nEnd If\nReturn 0\nEnd Function", code);
            Assert.EndsWith("End Class\n", code);
        }

        [Fact]
        public void SerializersRoundTrip()
        {
            var entities = new List<FormulaEntity> { new FormulaEntity() };
            entities[0].Data.Add("Formula", "Width*2");
            // The temporary file is removed in the finally block even when serialising or the
            // assertion fails.
            var file = Path.GetTempFileName();
            try
            {
                ReaderHelper.Serialize(file, entities);
                Assert.Equal("Width*2", ReaderHelper.Deserialize<List<FormulaEntity>>(file)[0].Data["Formula"]);
            }
            finally
            {
                File.Delete(file);
            }
            // The in-memory Serialize overload returns something that Deserialize takes directly,
            // so no file is involved.
            Assert.Equal("Width*2", ReaderHelper.Deserialize<List<FormulaEntity>>(ReaderHelper.Serialize(entities))[0].Data["Formula"]);
            var data = new List<EpdRangeInfoDto> { TestWorkbook.Config("Formula_1", "Design", "FormulaReader", "*Name", "Formula") };
            var xml = DataContractSerializeHelper<List<EpdRangeInfoDto>>.PackToXML(data);
            // The first column, given as "*Name", comes back from the XML round trip with
            // IsIDColumn still 1.
            Assert.Equal(1, DataContractSerializeHelper<List<EpdRangeInfoDto>>.UnPackFromXML(xml)[0].ColumnInfoList[0].IsIDColumn);
        }
    }
}

/*
 * Compiles hand-written VB with CompileTool and checks formulas with VBTestCodeTester.Check. The
 * CompileState field registers six parameters of types Number, Text and YES/NO for the equipment
 * type CompilerTests, and Dispose restores the shared state. RunItem wraps lines in a SheetRunItem
 * class derived from CRunItemBase, under the Head imports. Annotation writes the range comment
 * that CompileTool uses to map VB errors back to a range and its rows, and Describe flattens each
 * ErrorInformation into "range start-end code line" for comparison.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Xunit;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Compiling generated VB: CompileTool (run item to DLL) and VBTestCodeTester (formula check).
    /// The formula tests give the platform stand-in parameters of one equipment type and take them away again.
    /// </summary>
    [Collection("Excel")]
    public class CompileToolTests : IDisposable
    {
        /// <summary>
        /// Lines end in "\r\n", which is why Describe trims a trailing '\r' from the code line of
        /// each error.
        /// </summary>
        private static readonly string Head = "Imports System\r\nImports System.Collections.Generic\r\nImports Jalnovik.EDS.ExcelAddIn.Business.RunItemBase\r\n"
            + "Imports Jalnovik.EDS.ExcelAddIn.FunctionLibrary\r\nImports Microsoft.VisualBasic\r\n";

        /// <summary>
        /// These names and types drive the formula tests: Number formulas are typed Double?, Text
        /// formulas String and YES/NO formulas Boolean?.
        /// </summary>
        private readonly CompileState state = new CompileState("Width:Number", "Height:Number", "Qty:Number", "Code:Text", "DoorType:Text", "Open:YES/NO");

        public void Dispose()
        {
            state.Dispose();
        }

        [Fact]
        public void ComplierAndGetDll_CompilesRunItemToDllBytesAndRemovesItsWorkFolder()
        {
            // DoorWidth evaluates 800 + 2 * 50 = 900, and FrameName evaluates "F" & CInt(3.0) =
            // "F3", so the loaded DLL must return these values.
            var script = RunItem(Annotation("Door", 5, 7), "Public Function DoorWidth() As Double?", "Return 800 + 2 * 50", "End Function",
                Annotation("Frame", 9, 9), "Public Function FrameName() As String", "Return \"F\" & CInt(3.0)", "End Function");
            List<ErrorInformation> errors;
            byte[] data;

            Assert.True(new CompileTool().ComplierAndGetDll(script, out errors, out data));

            Assert.Empty(errors);
            // No folder may be left beside the test assembly after a successful compile.
            Assert.Empty(state.NewWorkFolders());
            var type = System.Reflection.Assembly.Load(data).GetType("SheetRunItem");
            Assert.Equal(typeof(CRunItemBase), type.BaseType);
            var item = Activator.CreateInstance(type);
            // The Double? result is boxed as a plain double, so it compares equal to 900.0.
            Assert.Equal(900.0, type.GetMethod("DoorWidth").Invoke(item, null));
            Assert.Equal("F3", type.GetMethod("FrameName").Invoke(item, null));
        }

        [Fact]
        public void ComplierAndGetDll_GivesOneErrorPerVbErrorWithRangeAndRowOfItsAnnotation()
        {
            // Wdth, Hght and Nme are undeclared. Each failing line is attributed to the annotation
            // above it: Door rows 5 to 7 or Frame rows 9 to 11.
            var script = RunItem(Annotation("Door", 5, 7), "Public Function DoorWidth() As Double?", "Dim w As Double? = Wdth", "Return w + Hght", "End Function",
                Annotation("Frame", 9, 11), "Public Function FrameName() As String", "Return Nme", "End Function");
            List<ErrorInformation> errors;
            byte[] data;

            Assert.False(new CompileTool().ComplierAndGetDll(script, out errors, out data));

            Assert.Null(data);
            // One error for each failing line, in source order.
            Assert.Equal(new[] { "Door 5-7 Dim w As Double? = Wdth", "Door 5-7 Return w + Hght", "Frame 9-11 Return Nme" }, errors.Select(Describe));
            Assert.All(errors, e => Assert.Contains("is not declared", e.Message));
        }

        [Fact]
        public void ErrorsAreMappedToTheNearestRangeAnnotationOnly()
        {
            // The Car annotation for rows 20 to 24 carries a SpecialExplain text, which the
            // mapping must still read as a range annotation.
            var annotated = new GenAnnotationInfoForEntity("Car", new EntityBase { RowRange = new Point(20, 24) }) { SpecialExplain = "x" }.GenAnnotation();
            // A has no annotation above it. B comes after Door and then Frame. C comes after Car.
            // PN comes after an annotation that names no range. Option Strict On turns B's Return
            // "1" into an implicit conversion error.
            var script = "Option Strict On\r\n" + Head + "Public Class SheetRunItem : Inherits CRunItemBase\r\n"
                + "Public Function A() As Integer\r\nReturn Undefined1\r\nEnd Function\r\n"
                + Annotation("Door", 5, 7) + "\r\n" + Annotation("Frame", 9, 11) + "\r\nPublic Function B() As Integer\r\nReturn \"1\"\r\nEnd Function\r\n"
                + new VBStatementAnnotation(annotated).GenCode() + "\r\nPublic Function C() As Integer\r\nReturn Undefined2\r\nEnd Function\r\n"
                + new VBStatementAnnotation("System property :[PN]").GenCode() + "\r\nPublic Property PN As Integer = Undefined3\r\nEnd Class\r\n";
            List<ErrorInformation> errors;

            // Each call gets a fresh GUID string as its third argument.
            Assert.False(new CompileTool().Complier(script, out errors, Guid.NewGuid().ToString()));

            // no annotation above; the nearest of two; one with an explanation; a non-range annotation stops the search
            Assert.Equal(new[] { " -1--1 Public Property PN As Integer = Undefined3", " -1--1 Return Undefined1", "Car 20-24 Return Undefined2", "Frame 9-11 Return \"1\"" },
                errors.Select(Describe).OrderBy(d => d));
            // B's error comes from Option Strict, not from an undeclared name, and it maps to
            // Frame, the nearest annotation, not to Door.
            Assert.StartsWith(" disallows implicit conversions", errors.Single(x => x.RangeName == "Frame").Message);
        }

        [Fact]
        public void Check_MapsGoodFormulasToTheVariablesTheyUse()
        {
            var exps = new[]
            {
                Formula(3, 2, "Width", "Height * 2 + 100"),
                Formula(4, 2, "DoorType", "\"D(\" & Code"),
                Formula(5, 2, "Open", "Height > 1000"),
                Formula(6, 3, "Qty", "(Height - Width) / 2"),
                Formula(7, 3, "#Width", "GetValuesFromGL(\"T1\", \"Width\")")
            };

            // Internals maps each name to itself.
            var result = VBTestCodeTester.Check(exps, Internals("Width", "Height", "Qty", "Code", "DoorType", "Open"));

            // Only the four formulas that use parameters appear, keyed by row and column, with the
            // variables they read. The "#Width" formula at row 7 gets no entry.
            Assert.Equal(new[] { "3,2 Height", "4,2 Code", "5,2 Height", "6,3 Height|Width" },
                result.Select(r => r.Key.RowIndex + "," + r.Key.ColumnIndex + " " + string.Join("|", r.Value)));
            // Each formula's InternalParamType follows the type registered for its target: Width
            // Double?, DoorType String, Open Boolean?, Qty Double?. The "#Width" formula stays
            // null.
            Assert.Equal(new[] { "Double?", "String", "Boolean?", "Double?", null }, exps.Select(e => e.InternalParamType));
        }

        [Fact]
        public void Check_ThrowsNamingTheFormulasThatFail()
        {
            var exps = new[]
            {
                Formula(3, 2, "Width", "Height * 2"),
                Formula(4, 2, "Qty", "(Height * 2"),
                Formula(5, 2, "Qty", "Height * * 2"),
                Formula(6, 2, "Qty", "Heigth + 1")
            };

            // Row 3 is valid. Rows 4 to 6 have an unclosed bracket, two operators in a row and the
            // undefined name "Heigth".
            var e = Assert.Throws<FormulaCompileException>(() => VBTestCodeTester.Check(exps, Internals("Width", "Height", "Qty")));

            // Distinct is needed because one row can carry more than one message.
            Assert.Equal(new[] { 4, 5, 6 }, e.ErrorValues.Select(v => v.RowIndex).Distinct().OrderBy(r => r));
            Assert.Contains(e.ErrorValues, v => v.RowIndex == 4 && v.ErrorMsg == LanguageHelper.GetString("FormulaLeftBracketCannotEnd"));
            Assert.Contains(e.ErrorValues, v => v.RowIndex == 5 && v.ErrorMsg == LanguageHelper.GetString("FormulaValueError"));
            Assert.Contains(e.ErrorValues, v => v.RowIndex == 6 && v.ErrorMsg == string.Format(LanguageHelper.GetString("CannotUseNotDefinedParameters"), "Heigth"));
        }

        [Fact]
        public void Check_FindsUnbalancedBracketsAndIllegalCharactersOutsideText()
        {
            var exps = new[]
            {
                Formula(1, 1, "Qty", "(Height"),
                Formula(2, 1, "Qty", "Height)"),
                Formula(3, 1, "Qty", "((Height)"),
                Formula(4, 1, "Qty", "Height ^ 2"),
                Formula(5, 1, "Code", "\"([^\" & Code"),
                Formula(6, 1, "Qty", "Height + [1")
            };

            var e = Assert.Throws<FormulaCompileException>(() => VBTestCodeTester.Check(exps, Internals("Height", "Qty", "Code")));

            // Gives the distinct messages reported for one formula row.
            Func<int, string[]> messages = row => e.ErrorValues.Where(v => v.RowIndex == row).Select(v => v.ErrorMsg).Distinct().ToArray();
            Assert.Contains(LanguageHelper.GetString("FormulaLeftBracketCannotEnd"), messages(1));
            Assert.Contains(LanguageHelper.GetString("FormulaRightBracketCannotStart"), messages(2));
            Assert.Contains(LanguageHelper.GetString("FormulaLeftRightBracketsCountNotEqual"), messages(3));
            Assert.Contains(string.Format(LanguageHelper.GetString("FormulaContainIllogalString"), "Height ^ 2", '^'), messages(4));
            // Brackets and "^" inside quoted text are not checked, so row 5 reports nothing.
            Assert.Empty(messages(5));
            // A "[" outside quotes at row 6 is reported with the same left-bracket message as the
            // unclosed "(" at row 1.
            Assert.Contains(LanguageHelper.GetString("FormulaLeftBracketCannotEnd"), messages(6));
        }

        [Fact]
        public void Check_QuotesAllInSpecialFunctionsFirst()
        {
            var exps = new[]
            {
                Formula(1, 1, "Qty", "CountRelease(Height, ALL)"),
                Formula(2, 1, "Qty", "CountPO(Height, all, 2)"),
                Formula(3, 1, "Qty", "CountCover(Height, 3)"),
                Formula(4, 1, "Code", "UseConfig(Code,ALL)"),
                Formula(5, 1, "Qty", "Height + Max(Height, 1)")
            };

            // The runtime assemblies have no CountRelease/CountPO/CountCover/UseConfig, so the test compile fails;
            // the rewrite is already done by then.
            Assert.Throws<FormulaCompileException>(() => VBTestCodeTester.Check(exps, Internals("Height", "Qty", "Code")));

            // An ALL argument, in any case, is quoted and the spaces after commas are removed:
            // CountRelease(Height, ALL) becomes CountRelease(Height,"ALL") and CountPO(Height,
            // all, 2) becomes CountPO(Height,"all",2). CountCover(Height, 3) and the Max call keep
            // their original text.
            Assert.Equal(new[] { "CountRelease(Height,\"ALL\")", "CountPO(Height,\"all\",2)", "CountCover(Height, 3)", "UseConfig(Code,\"ALL\")", "Height + Max(Height, 1)" },
                exps.Select(x => x.Content));
        }

        /// <summary>
        /// Returns the VB comment line that marks the rows x to y of a range, in the form
        /// CompileTool maps errors with.
        /// </summary>
        private static string Annotation(string range, int x, int y)
        {
            return new VBStatementAnnotation(new GenAnnotationInfoForEntity(range, new EntityBase { RowRange = new Point(x, y) }).GenAnnotation()).GenCode();
        }

        /// <summary>
        /// Wraps the given lines in SheetRunItem, the type name the tests load from the compiled
        /// DLL.
        /// </summary>
        private static string RunItem(params string[] lines)
        {
            return Head + "Public Class SheetRunItem : Inherits CRunItemBase\r\n" + string.Join("\r\n", lines) + "\r\nEnd Class\r\n";
        }

        /// <summary>
        /// For example, an error on "Return w + Hght" under the Door annotation becomes "Door 5-7
        /// Return w + Hght".
        /// </summary>
        private static string Describe(ErrorInformation e)
        {
            return e.RangeName + " " + e.Range.Start.Row + "-" + e.Range.End.Row + " " + e.CodeLine.TrimEnd('\r');
        }

        private static FormulaValueStatement Formula(int row, int column, string variable, string content)
        {
            // Passes null for every other constructor argument, so only the row, column, content
            // and target variable matter.
            return new FormulaValueStatement(row, column, content, null, variable, null);
        }

        private static Dictionary<string, string> Internals(params string[] names)
        {
            // Maps each parameter name to itself, so each formula name and internal name are the
            // same.
            return names.ToDictionary(n => n, n => n);
        }
    }
}

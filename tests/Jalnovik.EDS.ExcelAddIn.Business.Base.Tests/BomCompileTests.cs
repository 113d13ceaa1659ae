/*
 * Compiles BOM, drawing, part and CAD range configurations to VB with CompileState, then checks
 * that fragments of the generated source are present. Tests share the platform service object that
 * DBServiceClient.Instance returns. The constructor adds six DB property DTOs to it that describe
 * the BomItem members the ranges compute into, and Dispose takes them out and disposes the
 * CompileState, which restores the static caches a compile fills. Bom and Condition change a
 * configuration from TestWorkbook in place and return it, so calls can nest. Compile normalises
 * the VB so expected fragments can be written with plain "\n" joins. The last two tests drive
 * ComplieConditionResultList and TableEntityCompileResult directly, without a workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Config;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.Services.PlatformClient;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// BOM, drawing and CAD ranges compiled through the example's SampleCompiler, and the rules under them.
    /// The tests give the platform stand-in DB properties (BOM members) and take them away again.
    /// </summary>
    [Collection("Excel")]
    public class BomCompileTests : IDisposable
    {
        /// <summary>
        /// The cast throws InvalidCastException when the instance is created if EGIPlatformService
        /// is any other type. Its DbProperties and PartDrawings collections outlive each test, so
        /// every test must undo what it adds to them.
        /// </summary>
        private readonly PlatformServiceStandIn platform = (PlatformServiceStandIn)DBServiceClient.Instance.EGIPlatformService;
        /// <summary>
        /// Holds the DTOs this instance registered, so Dispose can remove entries equal to these
        /// and leave the rest of DbProperties alone.
        /// </summary>
        private readonly List<EpdDbPropertyDto> added = new List<EpdDbPropertyDto>();
        /// <summary>
        /// Field initializers run before the constructor body, so the static state is captured
        /// before any range is read or compiled.
        /// </summary>
        private readonly CompileState state = new CompileState();

        public BomCompileTests()
        {
            // id:member:kind (1 in the item dictionary, 2 a BomItem member)
            foreach (var p in new[] { "1:DrawingNumber:2", "2:Color:1", "3:Params:1", "4:Material:2", "5:Conditions:1", "6:PartNumber:2" })
            {
                // For example, "4:Material:2" splits into {"4", "Material", "2"}, giving PropId 4,
                // MemberName "Material", DbColName "MATERIAL" and CorrespondVariable 2.
                var f = p.Split(':');
                // PropType is 1 for all six entries. Only the id, the name and the kind vary.
                added.Add(new EpdDbPropertyDto { PropId = int.Parse(f[0]), MemberName = f[1], DbColName = f[1].ToUpper(), PropType = 1, CorrespondVariable = int.Parse(f[2]) });
            }
            // The properties are added before any test body runs, so the compiler can resolve
            // ComputePropId values 1 to 6 to these members.
            platform.DbProperties.AddRange(added);
        }

        /// <summary>
        /// The DbProperties entries are removed first, and then the CompileState puts the caches,
        /// context lists, parameters and work folders back.
        /// </summary>
        public void Dispose()
        {
            platform.DbProperties.RemoveAll(added.Contains);
            state.Dispose();
        }

        /// <summary>
        /// A column computed into BOM member property id (usage: 1 dictionary, 4 if/else key, 8 quantity; type: 3 text, 4 conditions, 5 dictionary).
        /// </summary>
        private static EpdRangeInfoDto Bom(EpdRangeInfoDto config, string column, int id, int usage, int type)
        {
            // Single throws if no column, or more than one column, has this name, so a misspelt
            // column fails while the configuration is being built and not later in the compile.
            var c = config.ColumnInfoList.Single(o => o.Name == column);
            c.ComputePropId = id;
            c.BomUsage = usage;
            c.BomDataType = type;
            // The same instance is returned after being changed, so one configuration can take
            // several Bom calls, one per computed column.
            return config;
        }

        /// <summary>
        /// Calls Conditions with 2 and the result column names, then sets AssociateRange and IsFix
        /// on the range. A null associate leaves the range with no associated range.
        /// </summary>
        private static EpdRangeInfoDto Condition(EpdRangeInfoDto config, string results, string associate = null)
        {
            Conditions(config, 2, results);
            config.RangeFullInfo.AssociateRange = associate;
            config.RangeFullInfo.IsFix = 0;
            return config;
        }

        /// <summary>
        /// Runs read and compile through CompileState and returns the VB in normalised form. The
        /// run item is discarded.
        /// </summary>
        private string Compile(out List<ErrorInformation> errors, params EpdRangeInfoDto[] ranges)
        {
            CRunItemBase item;
            // Splitting on '\n' leaves any '\r' at the end of a line, and Trim removes it along
            // with the indentation. For example, "  If x Then\r\n\r\n  End If" becomes "If x
            // Then\nEnd If" once the blank line is dropped.
            return string.Join("\n", state.Run(ranges.ToList(), out errors, out item).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        /// <summary>
        /// Builds the Input and Internal parameter ranges for a sheet. The "*" prefix marks ID as
        /// the ID column, "PropertyName:Name" maps a property to the sheet header Name, and ID and
        /// PropertyName become member columns.
        /// </summary>
        private static EpdRangeInfoDto[] Parameters(string sheet)
        {
            return new[]
            {
                Config("Input", sheet, "InputParameterReader", "*ID", "PropertyName:Name", "Type"),
                Config("Internal", sheet, "InternalParameterReader", "*ID", "PropertyName:Name", "Type")
            }.Select(c => Members(c, "ID", "PropertyName")).ToArray();
        }

        [Fact]
        public void DrawingRangesAndTheirAssociatedRanges_CompileToComputeBom()
        {
            // Each XLogic_/SingleColumnConditionValue_ pair is opened on the Condition cell of the
            // first data row of DrawingPart (row 2, column 10) or of BomProps (row 11, column 6).
            // The "@Color" cell refers to the Color parameter, and "Area,H" lists the parameters
            // for the Params dictionary.
            new TestWorkbook("BomDrawing")
                .Range("Input", 1, 1, Row("ID", "Name", "Type"), Row("1", "H", "Number"), Row("2", "Color", "Text"))
                .Range("Internal", 5, 1, Row("ID", "Name", "Type"), Row("20001", "Area", "Number"))
                .Range("Drawing", 1, 5, Row("No", "DrawingNo", "Color", "Params"), Row("1", "D1", "Red", null), Row("2", "D2", "@Color", "Area,H"))
                .Range("XLogic_P1", 2, 10, Row(null, null), Row(""))
                .Range("SingleColumnConditionValue_P1", 2, 10, Row(null, null), Row(""))
                .Range("DrawingPart", 1, 9, Row("No", "Condition", null, "Material"), Row("1", "H", null, null), Row(null, "100", null, "\"Steel\""), Row("2", null, null, "Wood"))
                .Range("Formula", 10, 1, Row("Name", "Condition", null, "Formula"), Row("Area", null, null, "H*2"))
                .Range("XLogic_B1", 11, 6, Row(null, null), Row(""))
                .Range("SingleColumnConditionValue_B1", 11, 6, Row(null, null), Row(""))
                .Range("BomProps", 10, 5, Row("No", "Condition", null, "Color"), Row("1", "H", null, null), Row(null, "100", null, "Blue"), Row("2", null, null, "Green"))
                .Open();
            // Formula computes Area, with results taken from its Formula column and no associated
            // range.
            var formula = Condition(Members(Config("Formula", "BomDrawing", "FormulaReader", "*PropertyName:Name", "Condition", "Formula"), "PropertyName"), "Formula");
            // This dependency lets the formula H*2 resolve H from Input and Area from Internal.
            formula.RangeFullInfo.DataDependRangeList = "Input,Internal";
            // Drawing makes DrawingNo the if/else key into property 1 (DrawingNumber), Color a
            // text dictionary entry into property 2 and Params a dictionary into property 3.
            // DrawingPart is associated with Drawing and sets Material (property 4). BomProps is
            // associated with Formula and adds Color again.
            var ranges = Parameters("BomDrawing").Concat(new[]
            {
                Bom(Bom(Bom(Config("Drawing", "BomDrawing", "ConfigurableReader", "*No", "DrawingNo", "Color", "Params"), "DrawingNo", 1, 4, 3), "Color", 2, 1, 3), "Params", 3, 1, 5),
                Bom(Condition(Config("DrawingPart", "BomDrawing", "ConfigurableReader", "*No", "Condition", "Material"), "Material", "Drawing"), "Material", 4, 0, 3),
                formula,
                Bom(Condition(Config("BomProps", "BomDrawing", "ConfigurableReader", "*No", "Condition", "Color"), "Color", "Formula"), "Color", 2, 1, 3)
            }).ToArray();
            List<ErrorInformation> errors;
            var vb = Compile(out errors, ranges);

            Assert.Empty(errors);
            // Expected fragments, traced: rows D1 and D2 become If/ElseIf branches on
            // BomItem.DrawingNumber, and the Else branch flags DRAWING_NOT_MATCH. Kind 1 members
            // (Color) go through AddItem, and kind 2 members (Material) go through
            // SetBomItemValue. "@Color" reads the variable through Function() Color. The Internal
            // parameter Area gets an "is set" check. The quoted "Steel" stays a string literal,
            // and the last fragment is the member metadata emitted for Material.
            foreach (var line in new[]
            {
                "Public Overrides Sub ComputeBom()\nIf (Equal(BomItem.DrawingNumber,\"D1\")) Then\nDrawingr2to2()\nElseIf (Equal(BomItem.DrawingNumber,\"D2\")) Then",
                "Else\nBomItem.SetStandard(false,\"DrawingNo\",CRunItemBase.DRAWING_NOT_MATCH)",
                "BomItem.DrawingNumber=\"D1\"\nBomItem.AddItem(\"Color\",_Value_ToString_1(\"Red\"))",
                "BomItem.AddItem(\"Color\", _ValueToString(Function() Color))",
                "BomItem.AddToTableParamListContainer(\"Params\",\"Area\", _ValueToString(Function() Area))",
                "If (Not(Me.__Areaisset)) Then\nBom.SetStandard(false,USE_UNSTANDARD_PARAMTER,\"Area\")",
                "Dim retSelectDrawingPartr2to3 As Integer = SelectDrawingPartr2to3(log)",
                "BomItem.SetStandard(false,\"DrawingPart\",CRunItemBase.USING_NOT_BE_ASSIGNMENTED_VAR,log)",
                "If ((Equal(H,100))) Then\nSetBomItemValue(BomItem, BomItem.Material, Function() \"Steel\", \"BomItem.Material\")\nReturn CRunItemBase.ONE_ROW_SELECTED",
                "Bom.AddItem(\"Color\",_Value_ToString_1(\"Blue\"))",
                "End If\nSelectBomPropsr11to12(\"\")\n'<Annotation>: RangeName : BomProps, RowRange: X=13 Y=13\nBom.AddItem(\"Color\",_Value_ToString_1(\"Green\"))\nEnd Sub",
                "item.BomMemberName=\"Material\"\nitem.MemberDataType=3\nitem.IsCorrespondMember=True"
            })
            {
                Assert.Contains(line, vb);
            }
            // Exactly one generated line may call SelectBomPropsr11to12, so the BomProps selection
            // is emitted once inside ComputeBom.
            Assert.Single(vb.Split('\n'), l => l.StartsWith("SelectBomPropsr11to12("));
        }

        [Fact]
        public void PBomRows_GetDrawingNumbersFromThePlatform_AndCadRangesCompile()
        {
            // These part-to-drawing pairs are expected to appear in the generated code as an
            // If/ElseIf chain that sets BomItem.DrawingNumber from BomItem.PartNumber.
            platform.PartDrawings["P101"] = "D-101";
            platform.PartDrawings["P102"] = "D-102";
            try
            {
                // PBom's first entry, "P1_", covers rows 2 to 4: a header row with condition H and
                // table type "PN/QT", then rows for H=100 and H=200 giving PN and QT. "P2" on row
                // 5 has no conditions. The two CAD ranges carry the "_SW" suffix.
                new TestWorkbook("BomPart")
                    .Range("Input", 1, 1, Row("ID", "Name", "Type"), Row("1", "H", "Number"))
                    .Range("XLogic_T1", 2, 7, Row(null, null), Row(""), Row(""))
                    .Range("SingleColumnConditionValue_T1", 2, 7, Row(null, null), Row(""), Row(""))
                    .Range("PBom", 1, 5, Row("Code", "TableType", "Condition", null, "PN", "QT"), Row("P1_", "PN/QT", "H", null, null, null),
                        Row(null, null, "100", null, "_01", "1"), Row(null, null, "200", null, "_02", "2"), Row("P2", null, null, null, null, null))
                    .Range("CAD_Title_1_SW", 8, 1, Row("Model", "Drawing", "Expanded"), Row("M1", "ED1", "YES"))
                    .Range("CAD_Command_1_SW", 8, 5, Row("Commands", "Layer", null, "Scale"), Row(null, "L1", null, "2"))
                    .Open();
                // PBom's results are its PN and QT columns. Its Condition column is computed into
                // property 5 (Conditions, a dictionary member) with data type 4, and its Code
                // column into property 6 (PartNumber) as text.
                var pbom = Bom(Bom(Condition(Members(Config("PBom", "BomPart", "ConfigurableReader", "*Code", "TableType", "Condition", "PN", "QT"), "Code", "TableType"), "PN,QT"),
                    "Condition", 5, 0, 4), "Code", 6, 0, 3);
                var title = Members(Config("CAD_Title_1_SW", "BomPart", "CADTitleReader", "*ModelName:Model", "EngineeringDrawing:Drawing", "ExpandedDrawing:Expanded"), "ModelName");
                var command = Config("CAD_Command_1_SW", "BomPart", "CADCommandReader", "*Commands");
                title.RangeFullInfo.FindName = "CADTitle";
                command.RangeFullInfo.FindName = "CADCommand";
                List<ErrorInformation> errors;
                // Only the Input parameter range is passed (Take(1)), because this workbook has no
                // Internal range.
                var vb = Compile(out errors, Parameters("BomPart").Take(1).Concat(new[] { pbom, title, command }).ToArray());

                Assert.Empty(errors);
                // Traced: the P1_ rows 2 to 4 and the P2 row 5 become SelectPartr2tor4 and
                // SelectPartr5tor5. The H=200 row assigns PN "_02" and Qty 2. P2 is compiled as
                // fixed. "YES" under Expanded becomes ExpandedDrawing = True, the "_SW" suffix
                // becomes CADType "SW", and the command values Scale "2" and Layer "L1" become
                // key/value pairs.
                foreach (var line in new[]
                {
                    "Public Overrides Sub ComputeBom()\nSelectPartr2tor4()\nSelectPartr5tor5()\nEnd Sub",
                    "Dim retComputeTableEntityConditionr2tor4 As Integer = ComputeTableEntityConditionr2tor4(log)",
                    "BomItem.SetStandard(false,\"PBom\",CRunItemBase.NONE_ROW_SELECTED_PN)",
                    "BomItem.AddToTableParamListContainer(\"Conditions\",\"H\", _ValueToString(Function() H))",
                    "If ((Equal(H,200))) Then\nBomItem.PN=\"_02\"\nSetBomItemValue(BomItem, BomItem.Qty, Function() 2, \"BomItem.Qty\")",
                    "Sub PartInfor2tor4(ByVal log As String)\n'<Annotation>: RangeName : PBom, RowRange: X=2 Y=4\nBomItem.PartNumber=\"P1_\"\nIf(BomItem.PN <> Nothing)",
                    "If (BomItem.PartNumber = \"P101\") Then\nBomItem.DrawingNumber = \"D-101\"\nElseIf (BomItem.PartNumber = \"P102\") Then\nBomItem.DrawingNumber = \"D-102\"\nEnd If\nBom.AddBomItem(BomItem)",
                    "BomItem.IsFixed=True\nBomItem.Code=\"P2\"",
                    "Public Overrides Sub SetCADTitleInfo()\nRelevanceModel = False\nExpandedDrawing = True\nEngineeringDrawingEx = \"ED1\"\nModelName = \"M1\"",
                    "cadCommand_SW.CADType = \"SW\"",
                    "cadCommand_SW.Commands.Add(New KeyValuePair(Of String, Object)(\"Scale\", \"2\"))",
                    "Dim item1_2 As KeyValuePair(Of String, Object) =  new KeyValuePair(Of String, Object)(\"Layer\", \"L1\")"
                })
                {
                    Assert.Contains(line, vb);
                }
            }
            finally
            {
                // Empties the whole mapping in finally, so later tests find no part drawings even
                // if an assertion failed.
                platform.PartDrawings.Clear();
            }
        }

        [Fact]
        public void ADrawingNumberTwiceInTheIfElseKeyColumn_IsAnInputError()
        {
            // D1 appears in both rows of a column that Bom marks as the if/else key (usage 4).
            new TestWorkbook("BomTwice").Range("Drawing", 1, 1, Row("No", "DrawingNo"), Row("1", "D1"), Row("2", "D1")).Open();
            List<ErrorInformation> errors;

            // The compile throws and never returns, so errors is not assigned on this path.
            var e = Assert.Throws<InputErrorsException>(() => Compile(out errors, Bom(Config("Drawing", "BomTwice", "ConfigurableReader", "*No", "DrawingNo"), "DrawingNo", 1, 4, 3)));

            // Exactly one input error is expected, and its message names the repeated value D1.
            Assert.Equal("D1 重复", e.Errors.Single().Message);
        }

        [Fact]
        public void ForcedElse_OfATableOfOverAHundredRows_IsKeptInItsLastSplitFunction()
        {
            var cls = new VBClass();
            // H is a nullable number variable. GenAssignFlagProperty is given the same VBClass
            // that Compile writes into, and its code is generated with that class.
            var h = new VBVariable("H", new NullableNumberDataType());
            h.GenAssignFlagProperty(cls);
            // Builds 102 rows with RowIndex i, condition H = i and result QT = i + 5. Row 0 gives
            // QT 5, and the last row gives H=101 and QT 106.
            var list = new ComplieConditionResultList
            {
                ResultDealer = new TableEntityCompileResult("QT"),
                FunctionNamePrefix = "T",
                ClassObject = cls,
                VariableList = new List<VBVariable> { h },
                DataList = Enumerable.Range(0, 102).Select(i => new ConditionResult
                {
                    RowIndex = i,
                    Conditions = { new CustomKeyValuePair { Key = "H", Value = i.ToString() } },
                    Results = { new CustomKeyValuePair { Key = "QT", Value = (i + 5).ToString() } }
                }).ToList()
            };
            // SystemOption.ForceSelectOneResult is static, so finally always resets it to false,
            // which keeps other tests from compiling with a forced Else branch.
            SystemOption.ForceSelectOneResult = true;
            try
            {
                list.Compile();
            }
            finally
            {
                SystemOption.ForceSelectOneResult = false;
            }

            // Uses the same normalisation as Compile, so the expected fragment can use "\n" joins.
            var vb = string.Join("\n", cls.GenCode().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            // The forced Else sits right after the last row (H=101, QT 106) and assigns row 0's QT
            // of 5, which is the "Function() 5" in the expected text.
            Assert.Contains("If ((Equal(H,101))) Then\nSetBomItemValue(BomItem, BomItem.Qty, Function() 106, \"BomItem.Qty\")\nReturn CRunItemBase.ONE_ROW_SELECTED\n"
                + "Else\nSetBomItemValue(BomItem, BomItem.Qty, Function() 5, \"BomItem.Qty\")\nEnd If", vb);
        }

        [Fact]
        public void TableEntityResult_NaEndsTheRow_UnderscoreQuantityIsNotInTable_DeleteIdIsAByRefParameter()
        {
            // Creates a dealer for a table type, opens function F on it and loads results given as
            // "key=value" pairs. It then writes the row-selected statements followed by the
            // all-conditions-false statements into one VBElse. It returns F's header line followed
            // by each statement, all joined by "|".
            Func<string, string, string> gen = (type, results) =>
            {
                var dealer = new TableEntityCompileResult(type);
                var f = dealer.CreateFunction("F");
                dealer.Data = new ConditionResult();
                dealer.Data.Results.AddRange(results.Split(',').Select(r => new CustomKeyValuePair { Key = r.Split('=')[0], Value = r.Split('=')[1] }));
                var stmts = new VBElse();
                dealer.GenResultCode(stmts, false);
                dealer.GenAllConditionFalseCode(stmts);
                // The first generated line containing "Function" is F's header, which shows
                // whether a ByRef parameter was added.
                return f.GenCode().Split('\n').First(l => l.Contains("Function")).Trim() + "|" + string.Join("|", stmts.Statements.Select(o => o.GenCode().Trim()));
            };

            // With the PN value NA, the row only returns NA_ROW_SELECTED and assigns nothing, even
            // though QT=1. The all-false case returns NONE_ROW_SELECTED_PN.
            Assert.Equal("Function F() As Integer|Return CRunItemBase.NA_ROW_SELECTED|Return CRunItemBase.NONE_ROW_SELECTED_PN", gen("PN/QT", "PN=NA,QT=1"));
            // A QT value of "_" is written as Qty=-9999, and the all-false case returns
            // NONE_ROW_SELECTED_QT.
            Assert.Equal("Function F() As Integer|BomItem.Qty=-9999|Return CRunItemBase.ONE_ROW_SELECTED|Return CRunItemBase.NONE_ROW_SELECTED_QT", gen("QT", "QT=_"));
            // The DELETEID type adds the parameter ByRef deleteId1 to F and assigns it the row's
            // value, 3, while the all-false case returns plain NONE_ROW_SELECTED.
            Assert.Equal("Function F(ByRef deleteId1 As Integer) As Integer|deleteId1=3|Return CRunItemBase.ONE_ROW_SELECTED|Return CRunItemBase.NONE_ROW_SELECTED", gen("DELETEID", "DELETEID=3"));
        }
    }
}

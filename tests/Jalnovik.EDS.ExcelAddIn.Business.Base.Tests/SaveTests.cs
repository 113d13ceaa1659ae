/*
 * Tests the save path of a design workbook through SampleEditor. It covers collecting references,
 * uploading cached data, compiling formulas into a DLL, collecting parameter definitions, and the
 * CommonMothed helpers that map Excel columns to database properties. The platform service taken
 * from DBServiceClient records what it receives in lists (SavedDlls, ExcelUploads, DbProperties,
 * Parameters), which the tests read and extend. The constructor snapshots those lists, the
 * settable FileData properties and CommonDataCache, then sets the FileData values that uploads are
 * checked against; xUnit disposes each instance after its test, putting everything back. Sample
 * prepares the example's workbook, and RefWorkbook builds a small sheet with TestWorkbook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using EdsExample;
using ExcelHost;
using Jalnovik.EDS.ExcelAddIn.AddIn;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.Exception;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using OfficeOpenXml;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.Services.PlatformClient;
using Xunit;
using static Jalnovik.EDS.ExcelAddIn.Business.Base.Tests.TestWorkbook;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Saving a design workbook through the example's EditorInterface, CollectRefInfo and CompilerMangaerBase subclasses.
    /// </summary>
    [Collection("Excel")]
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Dispose removes from this service's lists everything past the counts recorded in the
        /// constructor.
        /// </summary>
        private readonly PlatformServiceStandIn platform = (PlatformServiceStandIn)DBServiceClient.Instance.EGIPlatformService;
        private readonly Dictionary<string, object> cacheBefore = CommonDataCache.Instance().GetAllCacheData();
        /// <summary>
        /// Holds every public FileData property that has a setter, with its value at construction.
        /// Dispose writes each value back through reflection.
        /// </summary>
        private readonly Dictionary<System.Reflection.PropertyInfo, object> fileBefore;
        private readonly bool? ignoreBefore = FileData.Instance.ShareParameter.IgnoreCheckout;
        /// <summary>
        /// These are list counts at construction; Dispose removes only the entries appended after
        /// them.
        /// </summary>
        private readonly int dllsBefore, uploadsBefore, propsBefore, paramsBefore;

        public SaveTests()
        {
            // The snapshot is taken before the assignments below, so Dispose restores the values
            // from before this test rather than D-1 and the rest.
            fileBefore = typeof(FileData).GetProperties().Where(p => p.GetSetMethod() != null).ToDictionary(p => p, p => p.GetValue(FileData.Instance, null));
            dllsBefore = platform.SavedDlls.Count;
            uploadsBefore = platform.ExcelUploads.Count;
            propsBefore = platform.DbProperties.Count;
            paramsBefore = platform.Parameters.Count;
            // These values reappear in the saved DLL and upload asserts, for example "D-1 PC-1 1
            // Rule 0".
            FileData.Instance.DocumentNo = "D-1";
            FileData.Instance.PCNo = "PC-1";
            FileData.Instance.FileType = (FileTypeFlag)1;
            FileData.Instance.DocumentType = "Rule";
            FileData.Instance.FactoryName = "F1";
            FileData.Instance.IsChildPartNo = 0;
            FileData.Instance.FileLanguage = "en";
            // Each test starts from null. Without a document number, both null and false make
            // SaveRefData throw, while true lets it return without uploading.
            FileData.Instance.ShareParameter.IgnoreCheckout = null;
        }

        public void Dispose()
        {
            foreach (var p in fileBefore)
            {
                p.Key.SetValue(FileData.Instance, p.Value, null);
            }
            FileData.Instance.ShareParameter.IgnoreCheckout = ignoreBefore;
            // RemoveRange(index, count) drops the entries added past each recorded count.
            // PartDrawings has no recorded count and is emptied.
            platform.SavedDlls.RemoveRange(dllsBefore, platform.SavedDlls.Count - dllsBefore);
            platform.ExcelUploads.RemoveRange(uploadsBefore, platform.ExcelUploads.Count - uploadsBefore);
            platform.DbProperties.RemoveRange(propsBefore, platform.DbProperties.Count - propsBefore);
            platform.Parameters.RemoveRange(paramsBefore, platform.Parameters.Count - paramsBefore);
            platform.PartDrawings.Clear();
            // Puts CommonDataCache back to the snapshot taken at construction.
            CompileState.RestoreCache(cacheBefore);
        }

        /// <summary>
        /// A main-flow (BranchType 0) range configuration whose listed columns are entity properties.
        /// </summary>
        private static EpdRangeInfoDto Cfg(string name, string reader, string members, params string[] columns)
        {
            // Config gets the shared sheet name SvSheet. BranchType 0 is the main flow, which
            // RefWorkbook overrides with 1 for its branch range.
            var config = Config(name, "SvSheet", reader, columns);
            config.RangeFullInfo.BranchType = 0;
            // An empty members string splits into one empty name, not into none.
            return Members(config, members.Split(','));
        }

        /// <summary>
        /// The host's part: the workbook's ranges read into the editor's cache.
        /// </summary>
        private static SampleEditor Editor(params EpdRangeInfoDto[] configs)
        {
            // The reader and the editor share one cache. Reading every range by name fills it
            // before SampleEditor is built over the same configurations.
            var cache = new Dictionary<string, object>();
            var read = new ExcelEntityRead(configs.ToList(), cache);
            configs.ToList().ForEach(c => read.GetDataEntity(c.RangeFullInfo.Name));
            return new SampleEditor(configs.ToList(), cache);
        }

        /// <summary>
        /// The example's sample workbook, its first formula (Area = L*W) replaced, opened and read (into the editor
        /// and CommonDataCache); the platform stand-in gets the sample's parameter definitions.
        /// </summary>
        private SampleEditor Sample(string areaFormula)
        {
            // Walks up from the test assembly's folder until it finds one holding
            // examples/Sample.xlsx, so the test can run from any output folder below it.
            var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(SaveTests).Assembly.CodeBase).LocalPath));
            while (!File.Exists(Path.Combine(dir.FullName, "examples", "Sample.xlsx")))
            {
                dir = dir.Parent;
            }
            var sample = Path.Combine(dir.FullName, "examples", "Sample");
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            // The cell on the Rules sheet whose text is L*W receives the formula under test and is
            // saved to a temp copy, leaving the example file unchanged. First throws if no cell
            // shows L*W.
            using (var package = new ExcelPackage(new FileInfo(sample + ".xlsx")))
            {
                package.Workbook.Worksheets["Rules"].Cells.First(c => c.Text == "L*W").Value = areaFormula;
                package.SaveAs(new FileInfo(path));
            }
            // The temp copy is deleted right after OpenWorkbook returns, and the reads below go
            // through the opened workbook.
            ExcelApplication.OpenWorkbook(path);
            File.Delete(path);
            // The platform gets the sample's parameter definitions from the XML file beside the
            // workbook.
            platform.Load(sample + ".platform.xml");
            FileData.Instance.CurrentEquipmentType = "Sample";
            // The range configurations come from Sample.ranges.xml. Each one is read into the
            // editor's cache, which is then copied key by key into CommonDataCache.
            var editor = Editor(DataContractSerializeHelper<List<EpdRangeInfoDto>>.UnPackFromFile(sample + ".ranges.xml").ToArray());
            editor.CacheReadedData.ToList().ForEach(o => CommonDataCache.Instance().SetRealData(o.Key, o.Value));
            return editor;
        }

        [Fact]
        public void SaveData_SavesTheReferencesAndTheDllOfTheSampleWithProgressShown()
        {
            VbCompiler.EnsureOnPath();
            var editor = Sample("L*W");
            editor.References.Collect();
            editor.SaveData();

            var dll = platform.SavedDlls.Last();
            // The DLL carries the FileData values set in the constructor: document number, PC
            // number, file type 1 and document type, followed by file flag 0.
            Assert.Equal("D-1 PC-1 1 Rule 0", string.Join(" ", dll.DrawingNumber, dll.PCNo, dll.DllType, dll.DocumentType, dll.FileFlag));
            // Checks the first two bytes of the compiled file.
            Assert.Equal(new byte[] { 0x4D, 0x5A }, dll.DllFile.Take(2));
            // The generated program code holds the Area formula L*W together with its name.
            Assert.Contains("Function() L*W,\"Area\")", dll.ProgramCode);
            // Exactly one data upload is made, and its JSON holds the Formula range's rows.
            Assert.Equal(uploadsBefore + 1, platform.ExcelUploads.Count);
            Assert.Contains("\"Formula\":[{", System.Text.Encoding.UTF8.GetString(platform.ExcelUploads.Last().Data));
            // The sample yields twelve parameters, listed in the order they were collected.
            Assert.Equal(new[] { "L", "W", "H", "Qty", "Levels", "Area", "Volume", "Ratio", "Kind", "Cnt", "Heights", "Half" }, editor.References.RefParas.Select(p => p.Name));
            // The progress form is still visible after SaveData returns and shows the last step
            // reached. It is closed once checked.
            var progress = FrmSavingLoad.GetInstance();
            Assert.True(progress.Visible);
            Assert.Equal("Saving: step 3 done.", progress.Controls[0].Text);
            progress.Close();
        }

        [Fact]
        public void SaveData_AFormulaThatDoesNotCompileThrowsItsRangeAndRowAndSavesNoDll()
        {
            VbCompiler.EnsureOnPath();
            // Depth is not among the sample's parameters, so the changed Area formula cannot
            // compile.
            var editor = Sample("L*W*Depth");

            var error = Assert.Throws<InputErrorsException>(() => editor.SaveData());
            // Closed before the asserts, so a failing assert does not leave the progress form
            // open.
            FrmSavingLoad.GetInstance().Close();
            Assert.Equal(InformationType.CompilationError, error.Type);
            // There is a single error, on the Formula range at row 2.
            Assert.Equal("Formula 2", error.Errors.Select(e => e.RangeName + " " + e.Range.Start.Row).Single());
            Assert.Contains("Depth", error.Message);
            // The failed compile adds nothing to SavedDlls.
            Assert.Equal(dllsBefore, platform.SavedDlls.Count);
            Assert.Equal(uploadsBefore + 1, platform.ExcelUploads.Count); // the data upload comes first
        }

        /// <summary>
        /// Parameters (main and branch), formulas reading drawings with GetValuesFromGL, a P-BOM table and its parts.
        /// </summary>
        private static EpdRangeInfoDto[] RefWorkbook()
        {
            // All ranges sit on SvSheet. Input holds L (values 1,2) and W, Internal holds Area
            // with ID 20001, and InputBranch holds B. Formula's Area calls GetValuesFromGL on
            // DWG-1, and PropFormula's two columns read DWG-2 and DWG-1. PBom's T1 and T2 at rows
            // 11 and 13 line up with PartNo's P1 and P2.
            new TestWorkbook("SvSheet")
                .Range("Input", 1, 1, Row("ID", "Name", "Values"), Row("1", "L", "1,2"), Row("2", "W"))
                .Range("Internal", 1, 5, Row("ID", "Name"), Row("20001", "Area"))
                .Range("InputBranch", 1, 8, Row("ID", "Name"), Row("3", "B"))
                .Range("Formula", 1, 11, Row("Name", "Formula"), Row("Area", "GetValuesFromGL(\"DWG-1\",\"L>1\",\"X\")"), Row("Vol", "L*W"))
                .Range("PropFormula", 1, 14, Row("Name", "F1", "F2"), Row("X, Y", "GetValuesFromGL(\"DWG-2\",\"\",\"X\")", "GetValuesFromGL(\"DWG-1\",\"\",\"Y\")"))
                .Range("PBom", 10, 1, Row("ID", "TableType"), Row("T1", "PN"), Row(), Row("T2", "PN"))
                .Range("PartNo", 10, 4, Row("ID", "Code"), Row("P1", "ABC"), Row(), Row("P2", "DEF"))
                .Open();
            // BranchType 1 makes B a branch parameter, which is collected with usage type 2.
            var branch = Cfg("InputBranch", "InputParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name");
            branch.RangeFullInfo.BranchType = 1;
            var formula = Cfg("Formula", "FormulaReader", "PropertyName,FormulaDetailLinkupValue", "*PropertyName:Name", "FormulaDetailLinkupValue:Formula");
            // SavePropId 5 on the Formula column becomes the type id of the DWG-1 reference.
            formula.ColumnInfoList[1].SavePropId = 5;
            var propFormula = Cfg("PropFormula", "FormulaReader", "PropertyName", "*PropertyName:Name", "Formula1:F1", "Formula2:F2");
            // F1 gives DWG-2 type 6 through its save property, and F2 gives DWG-1 type 7 through
            // its compute property.
            propFormula.ColumnInfoList[1].SavePropId = 6;
            propFormula.ColumnInfoList[2].ComputePropId = 7;
            return new[]
            {
                Cfg("Input", "InputParameterReader", "ID,PropertyName,ValueList", "*ID", "PropertyName:Name", "ValueList:Values"),
                Cfg("Internal", "InternalParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name"),
                branch, formula, propFormula,
                Cfg("PBom", "ConfigurableReader", "TableType", "*ID", "TableType"),
                Cfg("PartNo", "ConfigurableReader", "Code", "*ID", "Code")
            };
        }

        [Fact]
        public void CollectRefInfo_CollectsParametersDrawingsAndPartNumbers()
        {
            var refs = Editor(RefWorkbook()).References;
            refs.Collect();
            refs.AddDrawingNoForConfigableEntity("DWG-3", 8, "A1", null, null, null, null, null, null, "P9", BranchType.Branch);
            // The same branch drawing is added a second time, yet RefDrawingNo keeps it once.
            refs.AddDrawingNoForConfigableEntity("DWG-3", 8, "A1", null, null, null, null, null, null, "P9", BranchType.Branch);

            // Usage type is 1 for input, 0 for internal and 2 for the branch parameter.
            Assert.Equal(new[] { "L:1", "W:1", "Area:0", "B:2" }, refs.RefParas.Select(p => p.Name + ":" + p.UsageType));
            // The two DWG-1 references differ in type id (5 and 7) and both stay. DWG-3 comes last
            // with branch type 1.
            Assert.Equal(new[] { "DWG-1:5:0", "DWG-2:6:0", "DWG-1:7:0", "DWG-3:8:1" },
                refs.RefDrawingNo.Select(d => d.ChildDrawing + ":" + d.ChildDrawingTypeId + ":" + d.BranchType));
            Assert.Equal("P9", refs.RefDrawingNo.Last().ChildPartNo);
            // The part codes of P1 and P2 become the keys of RefPartNo.
            Assert.Equal(new[] { "ABC", "DEF" }, refs.RefPartNo.Keys);
        }

        [Fact]
        public void SaveRefData_UploadsTheCachedDataOrReportsThePlatformsErrors()
        {
            var editor = Editor(RefWorkbook());
            // The Input rows are stored under a separate cache key, SvInput, so the upload's JSON
            // can be checked for it.
            CommonDataCache.Instance().SetRealData("SvInput", editor.CacheReadedData["Input"]);
            editor.References.SaveRefData();

            var upload = platform.ExcelUploads.Last();
            // The upload metadata comes from FileData as set in the constructor.
            Assert.Equal("D-1 PC-1 1 Rule F1 0 en", string.Join(" ", upload.DocumentNo, upload.PCNo, upload.FileType, upload.DocumentType,
                upload.FactoryName, upload.IsChildPartNo, upload.Language));
            Assert.Contains("\"SvInput\":[{", System.Text.Encoding.UTF8.GetString(upload.Data));

            // Without a document number, SaveRefData throws unless IgnoreCheckout is true.
            FileData.Instance.DocumentNo = null;
            foreach (var ignore in new bool?[] { null, false })
            {
                FileData.Instance.ShareParameter.IgnoreCheckout = ignore;
                Assert.Equal("The document number is missing.", Assert.Throws<EpdBusinessException>(() => editor.References.SaveRefData()).Message);
            }
            FileData.Instance.ShareParameter.IgnoreCheckout = true;
            // With IgnoreCheckout true it returns without uploading, so the count stays one above
            // the start.
            editor.References.SaveRefData();
            Assert.Equal(uploadsBefore + 1, platform.ExcelUploads.Count);
        }

        [Fact]
        public void InputParameterSave_CollectsTheParameterDefinitions()
        {
            var configs = RefWorkbook().ToList();
            // A hidden configuration sharing the find name Input is inserted first.
            var hidden = Cfg("Hidden", "InputParameterReader", "ID,PropertyName", "*ID", "PropertyName:Name");
            hidden.RangeFullInfo.FindName = "Input";
            hidden.RangeFullInfo.IsHide = 1;
            configs.Insert(0, hidden);
            var editor = Editor(configs.ToArray());
            // With a null list, the parameters land in the save's own DataParameterList.
            var save = new InputParameterSave(editor, null, new KeyValuePair<int, List<string>>(1, new List<string>()));

            Assert.True(save.SaveData());
            // Each parameter renders as name, value range, usage type and OrderId. OrderId is the
            // row's ID (1, 2, 20001, 3), and only L has a value range. The hidden configuration
            // adds nothing.
            Assert.Equal(new[] { "L 1,2 1 1", "W  1 2", "Area  0 20001", "B  2 3" },
                save.DataParameterList.Select(p => $"{p.Name} {p.ValueRange} {p.UsageType} {p.OrderId}"));

            // The caller's own list receives them.
            var given = new List<RefParameter>();
            new InputParameterSave(editor, given, new KeyValuePair<int, List<string>>(1, new List<string>())).SaveData();
            Assert.Equal(new[] { "L", "W", "Area", "B" }, given.Select(p => p.Name));
        }

        /// <summary>
        /// The target of CommonMothed's fill methods. Part_No receives the value mapped to member
        /// name PartNo, Qty is nullable and Weight is a double.
        /// </summary>
        private class Bom
        {
            public string Part_No { get; set; }

            public int? Qty { get; set; }

            public double Weight { get; set; }
        }

        [Fact]
        public void CommonMothed_MapsColumnsToDbPropertiesAndFillsObjects()
        {
            platform.DbProperties.AddRange(new[]
            {
                new EpdDbPropertyDto { PropId = 901, DbColName = "PART_NO", MemberName = "PartNo" },
                new EpdDbPropertyDto { PropId = 902, DbColName = "QTY", MemberName = "Qty" },
                new EpdDbPropertyDto { PropId = 903, DbColName = "WEIGHT", MemberName = "Weight" }
            });
            // Part is range 4. Note is left out by SavePropId -1, and Other by belonging to range
            // 5, even though its save property 901 exists.
            var part = Cfg("Part", "ConfigurableReader", "", "Code", "Count", "Kg", "Note", "Other");
            part.RangeFullInfo.RangeId = 4;
            part.ColumnInfoList.ForEach(c => c.OwnerRange = 4);
            part.ColumnInfoList[0].SavePropId = 901;
            part.ColumnInfoList[1].SavePropId = 902;
            part.ColumnInfoList[2].SavePropId = 903;
            part.ColumnInfoList[3].SavePropId = -1;
            part.ColumnInfoList[4].OwnerRange = 5;
            part.ColumnInfoList[4].SavePropId = 901;
            var title = Cfg("TitleRange", "TitleIdReader", "", "Head", "Remark"); // Remark has no save property
            title.RangeFullInfo.FindName = "Title";
            title.ColumnInfoList[0].SavePropId = 901;
            // Formula is given no columns.
            var editor = new SampleEditor(new List<EpdRangeInfoDto> { part, title, Cfg("Formula", "FormulaReader", "") }, new Dictionary<string, object>());

            // Only Part's three columns map, each to the DbColName and MemberName of its save
            // property. TitleRange and Formula map none.
            var map = CommonMothed.GetColumnMap(editor, 1);
            Assert.Equal(new[] { "Part:Code=PART_NO/PartNo,Count=QTY/Qty,Kg=WEIGHT/Weight", "TitleRange:", "Formula:" },
                map.Select(m => m.Key + ":" + string.Join(",", m.Value.Select(d => $"{d.ExcelColumn}={d.DBColumn}/{d.PropertyName}"))));
            // The list restricts the map to the ranges it names.
            Assert.Equal(new[] { "Part" }, CommonMothed.GetColumnMap(editor, 1, new List<string> { "Part" }).Keys);
            // Each find name resolves to its range name.
            Assert.Equal("Title=TitleRange Formula=Formula", string.Join(" ",
                CommonMothed.GetFixedName(new[] { "Title", "Formula" }, 1, editor.RangeConfigInfo).Select(o => o.Key + "=" + o.Value)));
            // An unknown find name throws.
            Assert.Equal("Failed to get the range.", Assert.Throws<Exception>(() => CommonMothed.GetFixedName(new[] { "Bom" }, 1, editor.RangeConfigInfo)).Message);
            // GetRelatedAreas returns the Title configuration, unless the list given does not name
            // it.
            Assert.Same(title, CommonMothed.GetRelatedAreas(editor.RangeConfigInfo, "Title", 1, null).Single());
            Assert.Empty(CommonMothed.GetRelatedAreas(editor.RangeConfigInfo, "Title", 1, new List<string> { "Part" }));

            // Builds a Part row at sheet row at, with Code P followed by at, the given Count text
            // and Kg 2.5.
            Func<int, string, ConfigableEntity> row = (at, count) => new ConfigableEntity
            {
                RowRange = new Point(at, at),
                Data = new Dictionary<string, string> { { "Code", "P" + at }, { "Count", count }, { "Kg", "2.5" } }
            };
            var bom = new Bom();
            var rows = new Dictionary<string, List<ConfigableEntity>> { { "Part", new List<ConfigableEntity> { row(2, "x"), row(5, "3"), row(6, "4") } } };
            // Rows 5 and 6 fall in the window 4 to 6, and row 2 does not. bom ends up with row 5's
            // values, with Qty parsed from "3".
            CommonMothed.SetConfigAreaValue(4, 6, ref bom, rows, map);
            Assert.Equal("P5 3 2.5", $"{bom.Part_No} {bom.Qty} {bom.Weight}");
            // Count "x" does not parse as an int, so Qty keeps 3 while Part_No becomes P2.
            CommonMothed.SetPropertys(ref bom, row(2, "x"), "Part", map);
            Assert.Equal("P2 3", $"{bom.Part_No} {bom.Qty}");

            // Add, Delete and Modify map to 100, 900 and 800.
            Assert.Equal(new[] { 100, 900, 800 }, new[] { ModifyDetailInfo.ModifyFlag.Add, ModifyDetailInfo.ModifyFlag.Delete, ModifyDetailInfo.ModifyFlag.Modify }
                .Select(CommonMothed.GetModifyFlag));
            // The names are split on commas and trimmed, and each becomes a Param with an empty
            // Value.
            Assert.Equal("<Root><Param><Name>L</Name><Value /></Param><Param><Name>W</Name><Value /></Param></Root>", CommonMothed.MakeXML("L, W"));
        }

        [Fact]
        public void EditorInterface_FindsRangeConfigsAndAsksThePlatformOnceForDbProperties()
        {
            var editor = new SampleEditor(new List<EpdRangeInfoDto> { Cfg("Input", "InputParameterReader", ""), Cfg("Formula", "FormulaReader", "") }, new Dictionary<string, object>());
            // FindRangeConfig matches on find name and throws for a name no configuration has.
            Assert.Equal("Formula", editor.FindRangeConfig("Formula").RangeFullInfo.FindName);
            Assert.Equal("No configuration found for the range Bom.", Assert.Throws<Exception>(() => editor.FindRangeConfig("Bom")).Message);

            platform.DbProperties.Add(new EpdDbPropertyDto { PropId = 901 });
            // The second call below returns the same list object, which lacks PropId 902, so this
            // editor asks the platform only once.
            var first = editor.GetDbPropertyList();
            platform.DbProperties.Add(new EpdDbPropertyDto { PropId = 902 });
            Assert.Same(first, editor.GetDbPropertyList());
            Assert.Equal(901, first.Last().PropId);
        }

        [Fact]
        public void CollectRefInfo_ErrorPaths()
        {
            var configs = RefWorkbook();
            // Skip(5) leaves only the PBom and PartNo configurations. Built over an empty cache,
            // Collect throws.
            var tableOnly = new SampleEditor(configs.Skip(5).ToList(), new Dictionary<string, object>()).References;
            Assert.Equal("The data cache is empty.", Assert.Throws<Exception>(() => tableOnly.Collect()).Message);

            // A formula column with neither a save nor a compute property: logged, the drawings are left out.
            configs[3].ColumnInfoList[1].SavePropId = null;
            var refs = Editor(configs).References;
            refs.Collect();
            // Even PropFormula's drawings, which still have their properties set, are missing,
            // while the part numbers are still found.
            Assert.Empty(refs.RefDrawingNo);
            Assert.Equal(2, refs.RefPartNo.Count);

            // A part range whose table range is not configured: no part numbers.
            var noTable = Editor(configs.Where(c => c.RangeFullInfo.FindName != "PBom").ToArray()).References;
            // The PartNo range is still read; only its pairing with PBom is gone.
            noTable.Collect();
            Assert.Empty(noTable.RefPartNo);
        }
    }
}

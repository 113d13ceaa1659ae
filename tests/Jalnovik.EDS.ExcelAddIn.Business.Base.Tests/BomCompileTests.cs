using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EdsExample;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.DataCache;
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
        private readonly PlatformServiceStandIn platform = (PlatformServiceStandIn)DBServiceClient.Instance.EGIPlatformService;
        private readonly List<EpdDbPropertyDto> added = new List<EpdDbPropertyDto>();
        private readonly List<string> read = new List<string>();
        private readonly string equipmentType = FileData.Instance.CurrentEquipmentType;
        private readonly HashSet<string> cached = new HashSet<string>(FileData.Instance.ParameterDic.Keys);
        private readonly string[] workFolders = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory);

        public BomCompileTests()
        {
            VbCompiler.EnsureOnPath();
            // id:member:kind (1 in the item dictionary, 2 a BomItem member)
            foreach (var p in new[] { "1:DrawingNumber:2", "2:Color:1", "3:Params:1", "4:Material:2", "5:Conditions:1", "6:PartNumber:2" })
            {
                var f = p.Split(':');
                added.Add(new EpdDbPropertyDto { PropId = int.Parse(f[0]), MemberName = f[1], DbColName = f[1].ToUpper(), PropType = 1, CorrespondVariable = int.Parse(f[2]) });
            }
            platform.DbProperties.AddRange(added);
            FileData.Instance.CurrentEquipmentType = "BOM-TEST";
        }

        public void Dispose()
        {
            platform.DbProperties.RemoveAll(added.Contains);
            FileData.Instance.CurrentEquipmentType = equipmentType;
            FileData.Instance.ParameterDic.Keys.Where(k => !cached.Contains(k)).ToList().ForEach(k => FileData.Instance.ParameterDic.Remove(k));
            read.ForEach(n => CommonDataCache.Instance().SetRealData(n, null));
            foreach (var dir in Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory).Except(workFolders))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A column computed into BOM member property id (usage: 1 dictionary, 4 if/else key, 8 quantity; type: 3 text, 4 conditions, 5 dictionary).
        /// </summary>
        private static EpdRangeInfoDto Bom(EpdRangeInfoDto config, string column, int id, int usage, int type)
        {
            var c = config.ColumnInfoList.Single(o => o.Name == column);
            c.ComputePropId = id;
            c.BomUsage = usage;
            c.BomDataType = type;
            return config;
        }

        private static EpdRangeInfoDto Members(EpdRangeInfoDto config, params string[] columns)
        {
            config.ColumnInfoList.Where(c => columns.Contains(c.Name)).ToList().ForEach(c => c.IsCorrespondMember = 1);
            return config;
        }

        private static EpdRangeInfoDto Condition(EpdRangeInfoDto config, string results, string associate = null)
        {
            config.RangeCondition = new EpdRangeConditionDto { ColumnName = "Condition", Offset = 0, MaxPropCount = 2, PerPropExcelCol = 1, ResultColumnNameList = results };
            config.RangeFullInfo.AssociateRange = associate;
            config.RangeFullInfo.IsFix = 0;
            return config;
        }

        private string Compile(out List<ErrorInformation> errors, params EpdRangeInfoDto[] ranges)
        {
            read.AddRange(ranges.Select(r => r.RangeFullInfo.Name));
            CompileRun.Read(ranges.ToList());
            byte[] dll;
            return CompileRun.Compile(ranges.ToList(), out errors, out dll);
        }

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
            new TestWorkbook("BomDrawing")
                .Range("Input", 1, 1, Row("ID", "Name", "Type"), Row("1", "H", "Number"), Row("2", "Color", "Text"))
                .Range("Internal", 5, 1, Row("ID", "Name", "Type"), Row("20001", "Area", "Number"))
                .Range("Drawing", 1, 5, Row("No", "DrawingNo", "Color", "Params"), Row("1", "D1", "Red", null), Row("2", "D2", "@Color", "Area,H"))
                .Range("XLogic_P1", 2, 10, Row(null, null), Row(""))
                .Range("SingleColumnConditionValue_P1", 2, 10, Row(null, null), Row(""))
                .Range("DrawingPart", 1, 9, Row("No", "Condition", null, "Material"), Row("1", "H", null, null), Row(null, "100", null, "\"Steel\""), Row("2", null, null, "Wood"))
                .Open();
            var ranges = Parameters("BomDrawing").Concat(new[]
            {
                Bom(Bom(Bom(Config("Drawing", "BomDrawing", "ConfigurableReader", "*No", "DrawingNo", "Color", "Params"), "DrawingNo", 1, 4, 3), "Color", 2, 1, 3), "Params", 3, 1, 5),
                Bom(Condition(Config("DrawingPart", "BomDrawing", "ConfigurableReader", "*No", "Condition", "Material"), "Material", "Drawing"), "Material", 4, 0, 3)
            }).ToArray();
            List<ErrorInformation> errors;
            var vb = Compile(out errors, ranges);
            Console.WriteLine(vb);
            Assert.Empty(errors);
        }
    }
}

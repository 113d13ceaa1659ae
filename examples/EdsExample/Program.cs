using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelHost;
using Jalnovik.EDS.ExcelAddIn.AddIn;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.Services.PlatformClient;

namespace EdsExample
{
    /// <summary>
    /// Reads a design workbook the way the add-in does: every configured range through ExcelEntityRead.
    /// Usage: EdsExample &lt;workbook.xlsx&gt; [read|save] [ranges.xml]; the range configuration defaults to the
    /// .ranges.xml file beside the workbook.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: EdsExample <workbook.xlsx> [read|save] [ranges.xml]");
                return 2;
            }
            string mode = args.Length > 1 ? args[1] : "read";
            string rangesPath = args.Length > 2 ? args[2] : Path.ChangeExtension(args[0], ".ranges.xml");
            ExcelApplication.OpenWorkbook(args[0]);
            var ranges = DataContractSerializeHelper<List<EpdRangeInfoDto>>.UnPackFromFile(rangesPath);
            if (ranges == null)
            {
                Console.Error.WriteLine("not a range configuration: " + rangesPath);
                return 1;
            }
            switch (mode)
            {
                case "read":
                    Read(ranges);
                    return 0;
                case "save":
                    Save(args[0], ranges);
                    return 0;
                default:
                    Console.Error.WriteLine("unknown mode: " + mode);
                    return 2;
            }
        }

        /// <summary>
        /// Reads every range, puts its entities into CommonDataCache and prints them.
        /// </summary>
        private static Dictionary<string, object> Read(List<EpdRangeInfoDto> ranges)
        {
            var cache = new Dictionary<string, object>();
            var read = new ExcelEntityRead(ranges, cache);
            foreach (var range in ranges)
            {
                var name = range.RangeFullInfo.Name;
                var list = read.GetDataEntity(name);
                CommonDataCache.Instance().SetRealData(name, list);
                var entities = ((IEnumerable<EntityBase>)list ?? new EntityBase[0]).ToList();
                Console.WriteLine("{0} ({1}): {2} entities", name, range.RangeFullInfo.ReaderClass.Split('.').Last(), entities.Count);
                foreach (var entity in entities)
                {
                    var values = entity.Data.Select(o => new KeyValuePair<string, string>(o.Key, o.Value))
                        .Concat(entity.GetType().GetProperties()
                            .Where(p => p.DeclaringType != typeof(EntityBase) && p.Name != "Condition")
                            .Select(p => new KeyValuePair<string, string>(p.Name, Show(p.GetValue(entity, null)))))
                        .Where(o => !string.IsNullOrEmpty(o.Value))
                        .Select(o => o.Key + "=" + o.Value);
                    Console.WriteLine("  rows {0}-{1}: {2}", entity.RowRange.X, entity.RowRange.Y, string.Join(", ", values));
                    var condition = entity as EntityBaseForCondition;
                    foreach (var result in condition == null || condition.Condition == null ? new List<ConditionResult>() : condition.Condition)
                    {
                        Console.WriteLine("    if {0} then {1}", Show(result.Conditions), Show(result.Results));
                    }
                }
            }
            return cache;
        }

        /// <summary>
        /// Reads the workbook, saves it the way the add-in does (EditorInterface.SaveData, with the saving progress
        /// form on screen) and prints what the platform holds then. The document information is the host's.
        /// </summary>
        private static void Save(string workbook, List<EpdRangeInfoDto> ranges)
        {
            FileData.Instance.DocumentNo = Path.GetFileNameWithoutExtension(workbook);
            FileData.Instance.PCNo = "PC-001";
            FileData.Instance.FileType = (FileTypeFlag)1;
            FileData.Instance.DocumentType = "Rule";
            FileData.Instance.FactoryName = "F1";
            FileData.Instance.IsChildPartNo = 0;
            FileData.Instance.FileLanguage = "en";
            var progress = FrmSavingLoad.GetInstance();
            progress.StartProgress(1);
            var editor = new SampleEditor(ranges, Read(ranges));
            progress.StopProgress(1);
            progress.StartProgress(2);
            editor.References.Collect();
            editor.SaveData();
            progress.Close();
            var platform = (PlatformServiceStandIn)DBServiceClient.Instance.EGIPlatformService;
            foreach (var dll in platform.SavedDlls)
            {
                Console.WriteLine("DLL: drawing {0}, PC {1}, type {2}, {3} bytes", dll.DrawingNumber, dll.PCNo, dll.DllType, dll.DllFile.Length);
            }
            foreach (var upload in platform.ExcelUploads)
            {
                Console.WriteLine("Excel data: document {0}, {1} bytes", upload.DocumentNo, upload.Data.Length);
            }
            Console.WriteLine("Parameters: " + string.Join(", ", editor.References.RefParas.Select(o => o.Name + "(" + o.UsageType + ")")));
            Console.WriteLine("Drawings: " + string.Join(", ", editor.References.RefDrawingNo.Select(o => o.ChildDrawing)));
            Console.WriteLine("Parts: " + string.Join(", ", editor.References.RefPartNo.Keys));
        }

        private static string Show(object value)
        {
            var pairs = value as IEnumerable<CustomKeyValuePair>;
            if (pairs != null)
                return string.Join(" and ", pairs.Select(o => o.Key + " " + o.Value));
            var items = value as IEnumerable;
            if (items != null && !(value is string))
                return "[" + string.Join(" ", items.Cast<object>().Select(Show)) + "]";
            return Convert.ToString(value);
        }
    }
}

/*
 * Runs one of three modes on a workbook and reports the result on the console and in the exit
 * code. Main opens the workbook, loads the range configuration and picks a mode. Read fills the
 * shared CommonDataCache through CompileRun.Read and prints each entity. Compile and Save depend
 * on that cache, so each one reads first. Save also fills FileData.Instance, builds a SampleEditor
 * from the cache and prints what DBServiceClient.Instance's platform service recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExcelHost;
using Jalnovik.EDS.ExcelAddIn.AddIn;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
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
    /// Usage: EdsExample &lt;workbook.xlsx&gt; [read|compile|save] [ranges.xml]; the range configuration defaults to the
    /// .ranges.xml file beside the workbook.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes are 2 for a usage problem (no arguments or an unknown mode), 1 for any
            // failure and 0 for success.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: EdsExample <workbook.xlsx> [read|compile|save] [ranges.xml]");
                return 2;
            }
            string mode = args.Length > 1 ? args[1] : "read";
            // For example, "plant/Door.xlsx" gives "plant/Door.ranges.xml" when no third argument
            // is given.
            string rangesPath = args.Length > 2 ? args[2] : Path.ChangeExtension(args[0], ".ranges.xml");
            ExcelApplication.OpenWorkbook(args[0]);
            var ranges = DataContractSerializeHelper<List<EpdRangeInfoDto>>.UnPackFromFile(rangesPath);
            // A null result from UnPackFromFile is reported as a bad configuration before any mode
            // runs.
            if (ranges == null)
            {
                Console.Error.WriteLine("not a range configuration: " + rangesPath);
                return 1;
            }
            try
            {
                switch (mode)
                {
                    case "read":
                        Read(ranges);
                        return 0;
                    // SampleCompiler takes the entities from CommonDataCache, so the read step has
                    // to fill the cache first.
                    case "compile":
                        Read(ranges);
                        return Compile(args[0], ranges);
                    // Save reads for itself, after it has set FileData.
                    case "save":
                        Save(args[0], ranges);
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown mode: " + mode);
                        return 2;
                }
            }
            catch (InputErrorsException e)
            {
                // Every error carried by the exception is printed, and the run fails with 1.
                PrintErrors(e.Errors);
                return 1;
            }
            catch (Exception e)
            {
                // the readers are called by reflection: their own message is the inner exception's
                Console.WriteLine((e is TargetInvocationException ? e.InnerException : e).Message);
                return 1;
            }
        }

        /// <summary>
        /// Prints each error the library reports with its range and rows, the way the add-in marks the cells.
        /// </summary>
        private static void PrintErrors(List<ErrorInformation> errors)
        {
            foreach (var error in errors)
            {
                // Convert.ToString turns a null CodeLine into an empty string, so Trim never runs
                // on null.
                Console.WriteLine("error in {0} rows {1}-{2}: {3} ({4})", error.RangeName, error.Range.Start.Row, error.Range.End.Row, error.Message, Convert.ToString(error.CodeLine).Trim());
            }
        }

        /// <summary>
        /// Reads every range, puts its entities into CommonDataCache and prints them.
        /// </summary>
        private static void Read(List<EpdRangeInfoDto> ranges)
        {
            // Each configured range name is a key here, and a null entity list comes back empty,
            // so the lookup below finds every range.
            var read = CompileRun.Read(ranges);
            foreach (var range in ranges)
            {
                var name = range.RangeFullInfo.Name;
                var entities = read[name];
                // Only the last segment of the reader's class name is shown, e.g.
                // "A.B.FormulaReader" gives "FormulaReader".
                Console.WriteLine("{0} ({1}): {2} entities", name, range.RangeFullInfo.ReaderClass.Split('.').Last(), entities.Count);
                foreach (var entity in entities)
                {
                    // Lists the entity's Data pairs and then its own public properties. Members
                    // declared on EntityBase and Condition are left out (the conditions print on
                    // their own lines below), and empty values are dropped.
                    var values = entity.Data.Select(o => new KeyValuePair<string, string>(o.Key, o.Value))
                        .Concat(entity.GetType().GetProperties()
                            .Where(p => p.DeclaringType != typeof(EntityBase) && p.Name != "Condition")
                            .Select(p => new KeyValuePair<string, string>(p.Name, Show(p.GetValue(entity, null)))))
                        .Where(o => !string.IsNullOrEmpty(o.Value))
                        .Select(o => o.Key + "=" + o.Value);
                    Console.WriteLine("  rows {0}-{1}: {2}", entity.RowRange.X, entity.RowRange.Y, string.Join(", ", values));
                    var condition = entity as EntityBaseForCondition;
                    // An entity that is not an EntityBaseForCondition, or has a null Condition,
                    // prints no condition lines.
                    foreach (var result in condition == null || condition.Condition == null ? new List<ConditionResult>() : condition.Condition)
                    {
                        Console.WriteLine("    if {0} then {1}", Show(result.Conditions), Show(result.Results));
                    }
                }
            }
        }

        /// <summary>
        /// Compiles the read ranges into the VB run-item class, prints it, and compiles it into a DLL.
        /// </summary>
        private static int Compile(string workbook, List<EpdRangeInfoDto> ranges)
        {
            // The PATH and platform setup has to happen before CompileRun.Compile, which needs the
            // compiler and the platform definitions.
            UseCompilerAndPlatform(workbook);
            List<ErrorInformation> errors;
            byte[] dll;
            Console.WriteLine(CompileRun.Compile(ranges, out errors, out dll));
            PrintErrors(errors);
            Console.WriteLine(dll == null ? "compile failed" : "DLL: " + dll.Length + " bytes");
            // A missing DLL means failure, but the errors above are printed either way.
            return dll == null ? 1 : 0;
        }

        /// <summary>
        /// Puts stubs/ (vbnc) on PATH and loads the platform stand-in's definitions for the workbook.
        /// </summary>
        private static void UseCompilerAndPlatform(string workbook)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the program's directory to the first one that holds stubs/vbnc, and
            // throws once it passes the file-system root.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "vbnc")))
            {
                dir = dir.Parent;
                if (dir == null)
                {
                    throw new FileNotFoundException("no stubs/vbnc (the VB compiler) above " + AppDomain.CurrentDomain.BaseDirectory);
                }
            }
            // Prepending puts this vbnc ahead of any other on PATH. The change holds only for this
            // process and the processes it starts.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // parameters without a Type column come from the platform: the stand-in's definitions for the workbook's name
            FileData.Instance.CurrentEquipmentType = Path.GetFileNameWithoutExtension(workbook);
            // The platform file is optional, e.g. "Door.xlsx" gives "Door.platform.xml".
            if (File.Exists(Path.ChangeExtension(workbook, ".platform.xml")))
            {
                ((PlatformServiceStandIn)DBServiceClient.Instance.EGIPlatformService).Load(Path.ChangeExtension(workbook, ".platform.xml"));
            }
        }

        /// <summary>
        /// Reads the workbook, saves it the way the add-in does (EditorInterface.SaveData, with the saving progress
        /// form on screen) and prints what the platform holds then. The document information is the host's.
        /// </summary>
        private static void Save(string workbook, List<EpdRangeInfoDto> ranges)
        {
            UseCompilerAndPlatform(workbook);
            // These values go in before the SampleEditor constructor, which copies them out of
            // FileData.
            FileData.Instance.DocumentNo = Path.GetFileNameWithoutExtension(workbook);
            FileData.Instance.PCNo = "PC-001";
            FileData.Instance.FileType = (FileTypeFlag)1;
            FileData.Instance.DocumentType = "Rule";
            FileData.Instance.FactoryName = "F1";
            FileData.Instance.IsChildPartNo = 0;
            FileData.Instance.FileLanguage = "en";
            var progress = FrmSavingLoad.GetInstance();
            // Progress step 1 covers reading and step 2 covers collecting and saving.
            progress.StartProgress(1);
            Read(ranges);
            // The editor is built after Read, so GetAllCacheData holds the entities of every
            // configured range.
            var editor = new SampleEditor(ranges, CommonDataCache.Instance().GetAllCacheData());
            progress.StopProgress(1);
            progress.StartProgress(2);
            // Collect fills the parameter, drawing and part lists printed at the end.
            editor.References.Collect();
            editor.SaveData();
            progress.Close();
            // The cast needs the platform service to be a PlatformServiceStandIn; any other type
            // throws, and Main reports the message.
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

        /// <summary>
        /// Condition pairs are joined with " and ", e.g. pairs (W, &gt;100) and (H, &lt;50) give "W
        /// &gt;100 and H &lt;50". Other collections are bracketed and shown item by item,
        /// recursively. A string is excluded from that case because it is itself enumerable, and
        /// null gives an empty string.
        /// </summary>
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

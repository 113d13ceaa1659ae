using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EdsExample;
using Jalnovik.EDS.ExcelAddIn.Business.RunItemBase;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.EPD.File.Data;
using Velririx.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.Services.PlatformClient;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Runs the example's read + compile (EdsExample.CompileRun) on the open workbook and puts back, on Dispose,
    /// the static state that touches: CommonDataCache, CompileContext, FileData, the platform stand-in's parameters
    /// and CompileTool's work folders.
    /// </summary>
    internal sealed class CompileState : IDisposable
    {
        private readonly PlatformServiceStandIn platform = (PlatformServiceStandIn)DBServiceClient.Instance.EGIPlatformService;
        private readonly Dictionary<string, object> cache = CommonDataCache.Instance().GetAllCacheData();
        private readonly CompileContext context = CompileContext.Instance();
        private readonly object[] contextLists;
        private readonly string equipmentType = FileData.Instance.CurrentEquipmentType;
        private readonly HashSet<string> parameters = new HashSet<string>(FileData.Instance.ParameterDic.Keys);
        /// <summary>
        /// Folders beside the test assembly at snapshot time. Any folder added later counts as a
        /// CompileTool work folder and is deleted on Dispose.
        /// </summary>
        private readonly string[] workFolders = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory);
        private readonly List<ParameterDefinition> added;

        /// <summary>
        /// definitions: "Name:DataType" parameters the platform stand-in gives for the equipment type "CompilerTests".
        /// </summary>
        public CompileState(params string[] definitions)
        {
            VbCompiler.EnsureOnPath();
            // Holds the list references. Dispose puts these same objects back and does not undo
            // changes made inside them.
            contextLists = new object[] { context.PropertyList, context.RangeList, context.InputParamList, context.InternalParamList, context.SystemVariable };
            // "Open:YES/NO" gives Name "Open" and DataType "YES/NO". A definition without ':'
            // throws IndexOutOfRangeException.
            added = definitions.Select(d => new ParameterDefinition { EquipmentType = "CompilerTests", Parameter = new EpdParameterDto { Name = d.Split(':')[0], DataType = d.Split(':')[1] } }).ToList();
            platform.Parameters.AddRange(added);
            // Matches the EquipmentType given to the added definitions.
            FileData.Instance.CurrentEquipmentType = "CompilerTests";
        }

        /// <summary>
        /// Reads the ranges into CommonDataCache and compiles them; returns the VB, errors and the run item (null on errors).
        /// </summary>
        public string Run(List<EpdRangeInfoDto> ranges, out List<ErrorInformation> errors, out CRunItemBase item)
        {
            // Read fills CommonDataCache with the range data, and Compile then works from it, so
            // the order matters.
            CompileRun.Read(ranges);
            byte[] dll;
            var vb = CompileRun.Compile(ranges, out errors, out dll);
            // No DLL means errors, and item is then null. The generated class must be named
            // SheetRunItem.
            item = dll == null ? null : (CRunItemBase)Activator.CreateInstance(System.Reflection.Assembly.Load(dll).GetType("SheetRunItem"));
            return vb;
        }

        public static object Get(CRunItemBase item, string property)
        {
            // Throws NullReferenceException when the run item has no public property of that name.
            return item.GetType().GetProperty(property).GetValue(item, null);
        }

        public void Dispose()
        {
            RestoreCache(cache);
            context.PropertyList = (List<EpdDbPropertyDto>)contextLists[0];
            context.RangeList = (List<EpdRangeInfoDto>)contextLists[1];
            context.InputParamList = (List<VBVariable>)contextLists[2];
            context.InternalParamList = (List<VBVariable>)contextLists[3];
            context.SystemVariable = (List<VBVariable>)contextLists[4];
            platform.Parameters.RemoveAll(added.Contains);
            FileData.Instance.CurrentEquipmentType = equipmentType;
            // ToList copies the keys first, so Remove does not change the collection being
            // enumerated.
            foreach (var key in FileData.Instance.ParameterDic.Keys.Where(k => !parameters.Contains(k)).ToList())
            {
                FileData.Instance.ParameterDic.Remove(key);
            }
            foreach (var dir in NewWorkFolders())
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The folders made beside the test assembly (CompileTool's work folders) since this state was taken.
        /// </summary>
        public List<string> NewWorkFolders()
        {
            return Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory).Except(workFolders).ToList();
        }

        /// <summary>
        /// Puts CommonDataCache back to a copy taken before (GetAllCacheData): ranges cached since are set to null.
        /// </summary>
        public static void RestoreCache(Dictionary<string, object> before)
        {
            foreach (var key in CommonDataCache.Instance().GetAllCacheData().Keys)
            {
                // Keys cached since the snapshot are set to null rather than removed.
                CommonDataCache.Instance().SetRealData(key, before.ContainsKey(key) ? before[key] : null);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;

namespace EdsExample
{
    /// <summary>
    /// The example's two steps on the open workbook: read every range into CommonDataCache, then compile.
    /// </summary>
    public static class CompileRun
    {
        /// <summary>
        /// Reads every configured range through ExcelEntityRead and caches its entities under the range name.
        /// </summary>
        public static Dictionary<string, List<EntityBase>> Read(List<EpdRangeInfoDto> ranges)
        {
            var read = new ExcelEntityRead(ranges, new Dictionary<string, object>());
            var result = new Dictionary<string, List<EntityBase>>();
            foreach (var range in ranges)
            {
                var name = range.RangeFullInfo.Name;
                var list = read.GetDataEntity(name);
                CommonDataCache.Instance().SetRealData(name, list);
                result[name] = ((IEnumerable<EntityBase>)list ?? new EntityBase[0]).ToList();
            }
            return result;
        }

        /// <summary>
        /// Compiles the cached ranges into the VB run-item class (returned) and that into a DLL (null on errors).
        /// Needs stubs/ on PATH and the runtime DLLs beside the program.
        /// </summary>
        public static string Compile(List<EpdRangeInfoDto> ranges, out List<ErrorInformation> errors, out byte[] dll)
        {
            var vb = new SampleCompiler(ranges).Compile();
            new CompileTool().ComplierAndGetDll(vb, out errors, out dll);
            return vb;
        }
    }
}

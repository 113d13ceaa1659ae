using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Velririx.EDS.ExcelAddIn.DataCache;

namespace EdsExample
{
    /// <summary>
    /// Compiles the sample document's rules into its DLL: the entities of every range (from the editor's cache,
    /// or read now) go into CommonDataCache, where SampleCompiler takes them from.
    /// </summary>
    public class SampleCompilerManager : CompilerMangaerBase
    {
        public SampleCompilerManager(EditorInterface editor)
            : base(editor)
        {
        }

        protected override void ReadData()
        {
            var read = new ExcelEntityRead(CompileData.RangeConfigInfo, CompileData.CacheReadedData);
            foreach (var range in CompileData.RangeConfigInfo)
            {
                CommonDataCache.Instance().SetRealData(range.RangeFullInfo.Name, read.GetDataEntity(range.RangeFullInfo.Name));
            }
        }

        protected override void GetExpand()
        {
        }

        protected override string CompileCode()
        {
            return new SampleCompiler(CompileData.RangeConfigInfo).Compile();
        }
    }
}

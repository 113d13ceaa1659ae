using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.Base;

namespace EdsExample
{
    /// <summary>
    /// Compiles the sample document's rules into its DLL: the data is the entities read into the editor's cache,
    /// the VB code is SampleCompiler's.
    /// </summary>
    public class SampleCompilerManager : CompilerMangaerBase
    {
        private Dictionary<string, object> data;

        public SampleCompilerManager(EditorInterface editor)
            : base(editor)
        {
        }

        protected override void ReadData()
        {
            var read = new ExcelEntityRead(CompileData.RangeConfigInfo, CompileData.CacheReadedData);
            data = new Dictionary<string, object>();
            foreach (var range in CompileData.RangeConfigInfo)
            {
                data[range.RangeFullInfo.Name] = read.GetDataEntity(range.RangeFullInfo.Name);
            }
        }

        protected override void GetExpand()
        {
        }

        protected override string CompileCode()
        {
            throw new System.NotImplementedException("SampleCompiler (h-c5a)");
        }
    }
}

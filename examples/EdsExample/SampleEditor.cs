using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.EPD.File.Data;

namespace EdsExample
{
    /// <summary>
    /// The sample document as the add-in edits it: its range configuration, the entities read from it (by range
    /// name) and the file information the host put into FileData; saves through SampleRefInfo and SampleCompilerManager.
    /// </summary>
    public class SampleEditor : EditorInterface
    {
        public SampleEditor(List<EpdRangeInfoDto> ranges, Dictionary<string, object> readData)
        {
            RangeConfigInfo = ranges;
            CacheReadedData = readData;
            AllCacheReadedData = readData;
            DrawingNo = FileData.Instance.GetDocumentNo();
            PCNo = FileData.Instance.GetPCNo();
            FileType = (int)FileData.Instance.FileType;
            DocumentType = FileData.Instance.GetDocumentType();
            IsChildPartNo = FileData.Instance.GetIsChildPartNo();
            CollectRefInfo = new SampleRefInfo(this);
            CompileManager = new SampleCompilerManager(this);
        }

        /// <summary>
        /// The collector of the document's references.
        /// </summary>
        public SampleRefInfo References
        {
            get { return (SampleRefInfo)CollectRefInfo; }
        }
    }
}

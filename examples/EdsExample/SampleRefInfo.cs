using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace EdsExample
{
    /// <summary>
    /// Collects what the sample document refers to: its parameters, the drawings its formulas read with
    /// GetValuesFromGL, and the part numbers of its "PBom" table joined to its "PartNo" range (when configured).
    /// </summary>
    public class SampleRefInfo : CollectRefInfo
    {
        public SampleRefInfo(EditorInterface editor)
            : base(editor)
        {
            CurFileTypeRange = new KeyValuePair<int, List<string>>(editor.FileType, new List<string>());
        }

        public void Collect()
        {
            var fileType = (FileTypeFlag)Editor.FileType;
            GetParasRefInfo();
            GetFormulaRefInfo(fileType);
            if (Editor.RangeConfigInfo.Any(o => o.RangeFullInfo.FindName == "PartNo"))
            {
                CollectTablePartCombinePartNo(fileType, "PBom", "PartNo", "Code");
            }
        }
    }
}

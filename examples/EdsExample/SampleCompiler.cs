using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;

namespace EdsExample
{
    /// <summary>
    /// Compiles the ranges of a design workbook that the read step put into CommonDataCache into the VB run-item
    /// class (SheetRunItem : Inherits CRunItemBase), each step only when its range (by FindName) is configured.
    /// </summary>
    public class SampleCompiler : CompilerBase
    {
        public SampleCompiler(List<EpdRangeInfoDto> ranges)
        {
            RangeConfigList = ranges;
            DbPropertyList = new List<EpdDbPropertyDto>();
            FileType = (FileTypeFlag)1;
        }

        public override string Compile()
        {
            ClassObject = new VBClass { BaseClass = "CRunItemBase" };
            foreach (var name in new[] { "System", "System.Collections.Generic", "System.Linq", "Jalnovik.EDS.ExcelAddIn.Business.RunItemBase",
                "Jalnovik.EDS.ExcelAddIn.FunctionLibrary", "Jalnovik.EDS.ExcelAddIn.Core.Data" })
            {
                ClassObject.AddUsing(name);
            }
            Initialize(new
            {
                InputParameters = Data<InputParameterEntity>("Input"),
                InputParametersMainBranch = Data<InputParameterEntity>("InputMainBranch"),
                InputParametersBranch = Data<InputParameterEntity>("InputBranch"),
                InternalParameters = Data<InternalParameterEntity>("Internal"),
                InternalParametersMainBranch = Data<InternalParameterEntity>("InternalMainBranch"),
                InternalParametersBranch = Data<InternalParameterEntity>("InternalBranch")
            });
            GenSetInputParameterFunc();
            // the XY tables' data first: formulas read it through GetValuesFromGL
            var steps = new List<VBFunction> { CompileXYTable(Data<XYTableEntity>("XYTable")) };
            var formula = GetRangeConfigByFindName("Formula") == null ? null : CompileFormula(Data<FormulaEntity>("Formula", "PropFormula"));
            steps.Add(formula);
            if (GetRangeConfigByFindName("Script") != null)
            {
                steps.Add(CompileScript(Data<ScriptEntity>("Script")));
            }
            // BOM, drawing and CAD ranges: their steps go here.
            GenComputInternalPara(steps);
            if (GetRangeConfigByFindName("Limitation") != null)
            {
                CompileLimitation(Data<LimitationEntity>("Limitation"));
            }
            // the parameter dump is called at the end of the formulas
            SaveAllParaList(formula ?? new VBFunction("NoFormula"));
            GenOutputProertyListFunction();
            return ClassObject.GenCode();
        }

        /// <summary>
        /// The entities read from the ranges with these FindNames (null when none is configured).
        /// </summary>
        private List<T> Data<T>(params string[] findNames)
        {
            List<T> list = null;
            foreach (var findName in findNames)
            {
                var range = RangeConfigList.Find(r => r.RangeFullInfo.FindName == findName);
                var data = range == null ? null : CommonDataCache.Instance().TryGetRealData<T>(range.RangeFullInfo.Name);
                list = data == null ? list : MergePartialList(list, data);
            }
            return list;
        }
    }
}

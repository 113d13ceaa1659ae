using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.Services.PlatformClient;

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
            DbPropertyList = DBServiceClient.Instance.EGIPlatformService.QueryAllDbProperty();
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
            CompileBom();
            CompileCad();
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
        /// Public Overrides Sub ComputeBom(): the drawing ranges (If BomItem.&lt;key&gt; = … one Sub per row, with the
        /// ranges associated to them), the BOM ranges associated to the Formula range, then each P-BOM row
        /// (table entity with its PN/QT logic table, part information and drawing numbers).
        /// </summary>
        private void CompileBom()
        {
            var fun = new VBFunction("ComputeBom") { IsOverride = true, IsPublic = true, IsSub = true };
            foreach (var range in RangeConfigList.FindAll(r => r.RangeFullInfo.FindName == "Drawing"))
            {
                var name = range.RangeFullInfo.Name;
                var list = Rows<ConfigableEntity>(name);
                var seem = new CompileForDrawingEntitySeem<ConfigableEntity>(name, "CRunItemBase.DRAWING_NOT_MATCH") { FunPrefix = name };
                foreach (var item in seem.Compile(list, fun.Body))
                {
                    var row = list.Find(e => item.Value.Name == name + "r" + e.RowRange.X + "to" + e.RowRange.Y);
                    ClassObject.AddFucntion(item.Value);
                    CompileDrawingInfo(row, name, item.Value);
                    CompilePropParamCheck(range, new List<ConfigableEntity> { row }, item);
                    CompileBomAssociateRange(RowsBeside(GetAssociateConfigableRange(name), row), item.Value);
                }
            }
            var formula = GetRangeConfigByFindName("Formula");
            foreach (var range in formula == null ? new List<EpdRangeInfoDto>() : GetAssociateConfigableRange(formula.RangeFullInfo.Name))
            {
                CompileFormulaAssociate(Rows<ConfigableEntity>(range.RangeFullInfo.Name), range, fun);
            }
            foreach (var range in RangeConfigList.FindAll(r => r.RangeFullInfo.FindName == "PBom"))
            {
                var name = range.RangeFullInfo.Name;
                foreach (var row in Rows<ConfigableEntity>(name))
                {
                    var result = new CompileForTableEntitySeem<ConfigableEntity>(name)
                    {
                        VariableList = AllVariables, ClassObject = ClassObject, OwnerFunct = fun,
                        ResultValueParser = new TableEntityReturnValueParser<ConfigableEntity>(name) { AssistantInfo = row }
                    }.Compile(row);
                    if (!result.IsContinueCompile)
                    {
                        continue;
                    }
                    var parts = RowsBeside(GetAssociateConfigableRange(name), row);
                    parts[name] = row;
                    foreach (var part in parts)
                    {
                        new CompileForLeftMostEntityOfPartInfo<ConfigableEntity>(part.Key)
                        {
                            BomVariable = new VBBomItem(), OwnerFunction = result.PartInfoFunction, TableTypeDictionary = result.TableTypeDictionary
                        }.Compile(part.Value);
                    }
                    var pair = new KeyValuePair<EntityBase, EntityBase>(row, row);
                    GenDrawingNumber(new TableCombinePartNumber { PartNoPropName = "Code" }.CollectTableCombinePartNumber(new List<KeyValuePair<EntityBase, EntityBase>> { pair }), result.PartInfoFunction);
                    result.GenPNAssginment();
                }
            }
            ClassObject.AddFucntion(fun);
        }

        /// <summary>
        /// The row of each range that starts on the same sheet row as the given row (ranges placed beside it).
        /// </summary>
        private Dictionary<string, ConfigableEntity> RowsBeside(List<EpdRangeInfoDto> ranges, EntityBase row)
        {
            var rows = new Dictionary<string, ConfigableEntity>();
            foreach (var range in ranges)
            {
                var beside = Rows<ConfigableEntity>(range.RangeFullInfo.Name).Find(e => e.RowRange.X == row.RowRange.X);
                if (beside != null)
                {
                    rows[range.RangeFullInfo.Name] = beside;
                }
            }
            return rows;
        }

        /// <summary>
        /// SetCADTitleInfo from the first CAD title row, SetCADInfo from every CAD title range (its rows with the
        /// command ranges of their CAD type, each under the command type written in its first cell) and
        /// GetOutputCADPropertyList from the first command range.
        /// </summary>
        private void CompileCad()
        {
            var titles = new List<CADTitleInfo>();
            RangeConfigList.FindAll(r => r.RangeFullInfo.FindName == "CADTitle").ForEach(r => titles.AddRange(Rows<CADTitleInfo>(r.RangeFullInfo.Name)));
            var commands = new List<CADCommandInfo>();
            RangeConfigList.FindAll(r => r.RangeFullInfo.FindName == "CADCommand").ForEach(r => commands.AddRange(new CADCommandReader(r).GetDataListWithFullRange(2)));
            if (titles.Count == 0)
            {
                return;
            }
            GenCADTitleInfo(titles[0]);
            var cadInfos = new Dictionary<CADTitleInfo, IDictionary<string, CADCommandInfo>>();
            titles.ForEach(t => cadInfos[t] = commands.FindAll(c => c.CadType == t.CadType).ToDictionary(c => c.CommandTypeString));
            GenCADInfo(cadInfos);
            GenOutputCADProertyFunction("GetOutputCADPropertyList", commands.FirstOrDefault());
        }

        /// <summary>
        /// The entities read from the named range (empty when it was not read).
        /// </summary>
        private static List<T> Rows<T>(string rangeName)
        {
            return CommonDataCache.Instance().TryGetRealData<T>(rangeName) ?? new List<T>();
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

/*
 * Compiles the input parameter entities into variables of the generated class. Compile first
 * fetches, in one platform call, the definitions of named parameters missing from
 * FileData.Instance.ParameterDic and caches them, so later FindVariable lookups can be answered
 * from the cache. It then adds one variable per entity, attaches an annotation built by
 * GenAnnotationInfoForEntity with the "Input" tag, and lets the base Compile emit everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

using Velririx.EDS.ExcelAddIn.DataCache;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Velririx.EDS.Services.PlatformClient;

using Velririx.EDS.EPD.File.Data;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 输入参数的编译器
    /// </summary>
    public class CompileForInputParam : CopmileClassBase
    {
        public List<InputParameterEntity> InputParameters { get; set; }

        public CompileForInputParam(List<InputParameterEntity> inputList)
        {
            this.InputParameters = inputList;
        }

        #region ICompile 成员

        public override bool Compile(VBClass VbClassEntity)
        {
            // Null or empty input reports success without calling the base Compile.
            if (null == InputParameters || InputParameters.Count<=0)
                return true;

            // Names are made distinct and blanks are removed, so each missing parameter is
            // requested only once.
            List<string> needGetParaName = InputParameters.Select(o => o.PropertyName).Distinct().ToList();
            needGetParaName = needGetParaName.Where(p => !string.IsNullOrWhiteSpace(p) && !FileData.Instance.ParameterDic.ContainsKey(p)).ToList();
            if (needGetParaName.Any())
            {
                var parameters = DBServiceClient.Instance.EGIPlatformService.GetParameterList(FileData.Instance.CurrentEquipmentType.ToString(), needGetParaName);
                foreach (var para in parameters)
                {
                    FileData.Instance.ParameterDic[para.Name] = para;
                }
            }

            foreach (InputParameterEntity entity in this.InputParameters)
            {
                VBVariable addedProperty = this.AddVariableProperty(entity, false);
                if (null != addedProperty)
                {
                    GenAnnotationInfoForEntity  gen = new GenAnnotationInfoForEntity ("Input" ,entity);
                    VBStatementAnnotation stmt = new VBStatementAnnotation(gen.GenAnnotation());
                    addedProperty.AnnotationForProperty = stmt;
                }
            }
            return base.Compile(VbClassEntity);
        }

        #endregion
    }
}

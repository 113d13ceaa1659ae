using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Business.Base;
using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Velririx.EDS.Services.PlatformClient;

using Velririx.EDS.EPD.File.Data;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 内部参数的编译器
    /// </summary>
    public class CompileForInternalParam : CopmileClassBase
    {
        public List<InternalParameterEntity> InternalParameters { get; set; }

        public CompileForInternalParam(List<InternalParameterEntity> inputList)
        {
            this.InternalParameters = inputList;
        }

        #region ICompile 成员

        /// <summary>
        /// Returns true without calling base.Compile when the list is null or empty, so nothing is
        /// added to the class in that case.
        /// </summary>
        public override bool Compile(VBClass VbClassEntity)
        {
            if (null == this.InternalParameters || this.InternalParameters.Count<=0)
            {
                return true;
            }

            // Only distinct, non-blank names not already in FileData.Instance.ParameterDic are
            // requested, so one service call covers the whole list and already cached names are
            // skipped.
            List<string> needGetParaName = InternalParameters.Select(o => o.PropertyName).Distinct().ToList();
            needGetParaName = needGetParaName.Where(p => !string.IsNullOrWhiteSpace(p) && !FileData.Instance.ParameterDic.ContainsKey(p)).ToList();
            if (needGetParaName.Any())
            {
                var parameters = DBServiceClient.Instance.EGIPlatformService.GetParameterList(FileData.Instance.CurrentEquipmentType.ToString(), needGetParaName);
                foreach (var para in parameters)
                {
                    // The indexer overwrites an existing key where Add would throw, so a repeated
                    // name in the service result keeps the last entry.
                    FileData.Instance.ParameterDic[para.Name] = para;
                }
            }

            foreach (InternalParameterEntity entity in this.InternalParameters)
            {
                VBVariable addedProperty = this.AddVariableProperty(entity,true);
                if (null != addedProperty)
                {
                    GenAnnotationInfoForEntity gen = new GenAnnotationInfoForEntity("Internal", entity);
                    VBStatementAnnotation stmt = new VBStatementAnnotation(gen.GenAnnotation());
                    addedProperty.AnnotationForProperty = stmt;
                }
            }
            return base.Compile(VbClassEntity);
        }
        #endregion
    }
}

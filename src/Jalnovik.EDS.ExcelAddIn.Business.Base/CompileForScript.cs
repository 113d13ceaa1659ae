/*
 * Collects user formula script text into a public Sub "FormulaScript" and adds it to the class.
 * Each non-blank script becomes one statement, annotated with Config's range name and the script's
 * row range, so that CompileTool can map compiler errors back to that range. The class-level work
 * is then left to base.Compile. The constructor refuses a null range config, because the
 * annotations need it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileForScript : CopmileClassBase
    {
        public List<VBVariable> AllVariables { get; set; }
        public List<ScriptEntity> Scripts { get; set; }

        public VBFunction CreateScriptFunc { get; set; }

        /// <summary>
        /// 需要检验的函数内引用的参数对象
        /// </summary>
        public List<VBVariable> CheckReferenceParamList { get; set; }
        public EGI.PlatformService.Contract.Dto.EpdRangeInfoDto Config { get; set; }

        public CompileForScript(List<ScriptEntity> scripts, EGI.PlatformService.Contract.Dto.EpdRangeInfoDto config)
        {
            if (config == null)
            {
                throw new Exception(string.Format("{0}", LanguageHelper.GetString("FormularScriptRangeConfigurationEmptyOrNotFind")));
            }

            Config = config;
            Scripts = scripts;
            CheckReferenceParamList = new List<VBVariable>();
        }

        public override bool Compile(VBClass vbClassEntity)
        {
            // With no scripts, no FormulaScript is added and CreateScriptFunc stays null.
            if (Scripts == null || Scripts.Count <= 0)
            {
                return true;
            }
            if (this.FunctionList == null)
            {
                this.FunctionList = new List<VBFunction>();
            }

            VBFunction scriptfun = new VBFunction("FormulaScript");
            scriptfun.IsPublic = true;
            scriptfun.IsSub = true;
            #region CreateScript

            foreach (ScriptEntity scriptEntity in Scripts)
            {
                // Blank or whitespace-only script text produces no statement.
                if (!string.IsNullOrWhiteSpace(scriptEntity.Text))
                {
                    // The annotation has the form "RangeName : name, RowRange: X=a Y=b", which
                    // CompileTool's regex parses back.
                    VBStatementAnnotation ann = new VBStatementAnnotation(new GenAnnotationInfoForEntity(Config.RangeFullInfo.Name, scriptEntity).GenAnnotation());
                    VBStatementConst st = new VBStatementConst(scriptEntity.Text);
                    st.Annotation = ann;
                    scriptfun.AddStatement(st);
                }

            }

            #endregion
            this.CreateScriptFunc = scriptfun;
            vbClassEntity.AddFucntion(scriptfun);
            return base.Compile(vbClassEntity);

        }

        /// <summary>
        /// Appends codeUnit to compoundState. When the variable generates an assign flag, codeUnit
        /// is assigned to that flag property. The method returns a Not(...) expression that is true
        /// when the input dictionary lacks the key propName.
        /// </summary>
        private string AddFuncStatement(VBCompoundStatement compoundState, string propName, string codeUnit)
        {

            VBDictionaryVariable input = VBFunctionLibrary.GetInputParamDic();
            string assignStr = string.Empty;

            VBVariable var = this.FindVariableInAllVars(propName);
            if (var.IsGenAssignFlag)
            {
                assignStr = VBCodeGenMisc.Assigment(var.AssignFlagProperty.VariableObj.Name, codeUnit);
            }
            else
            {
                assignStr = codeUnit;
            }

            compoundState.AddStatement(new VBStatementConst(assignStr));
            return "Not(" + input.CallFunction("ContainsKey", VBCodeGenMisc.StringLiteral(propName)) + ")";
        }

        private VBVariable FindVariableInAllVars(string propName)
        {
            // AllVariables must be set before any lookup. A null list raises a localized error
            // instead of a null reference.
            if (AllVariables == null)
            {
                throw new Exception(LanguageHelper.GetString("CheckInputAndInternalRangeAndSystemParametersIsEmpty"));
            }
            // Matching ignores case and surrounding spaces, so " len " finds "LEN". When several
            // variables match, the first one wins, and no match throws a localized error that
            // names propName.
            List<VBVariable> vars = this.AllVariables.Where(p => p.Name.Trim().ToUpper() == propName.Trim().ToUpper()).ToList();
            if (vars.Count < 1)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("UseNotStatementVariable"), propName));
            }
            return vars[0];
        }


    }
}

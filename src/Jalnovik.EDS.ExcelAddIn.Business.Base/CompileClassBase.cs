/*
 * Base for the compilers that turn parameter entities into variables and functions of a generated
 * VBClass. AddVariableProperty resolves each variable's data type, first from the entity's "Type"
 * entry and otherwise through FindVariable. FindVariable checks the system variable list, then the
 * cached FileData.Instance.ParameterDic and finally the platform service. Each created variable is
 * appended to PropertyList, and Compile later walks PropertyList and FunctionList to emit their
 * members, so variables must be added before Compile runs. Subclasses such as CompileForInputParam
 * override Compile to fill the list and then call this base version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;

using Velririx.EDS.ExcelAddIn.DataCache;
using Jalnovik.EGI.PlatformService.Contract;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.Services.PlatformClient;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Velririx.EDS.EPD.File.Data;


namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CopmileClassBase
    {
        /// <summary>
        /// Index name handed to every array variable created here.
        /// </summary>
        protected const string _ArrayIndexer = "i"; 
        /// <summary>
        /// Created on demand by AddVariableProperty and null until the first variable is added;
        /// Compile accepts the null case.
        /// </summary>
        public List<VBVariable> PropertyList
        {
            get;
            set;
        }

        /// <summary>
        /// Only what a subclass or caller assigns here is added to the class by Compile.
        /// </summary>
        public List<VBFunction> FunctionList
        {
            get;
            set;
        }



        /// <summary>
        /// Creates a variable for one entity, appends it to PropertyList and returns it; an entity
        /// without a property name gives null and adds nothing. isGenAssignFlag is copied onto the
        /// variable.
        /// </summary>
        public VBVariable AddVariableProperty(ParameterEntity entity,bool isGenAssignFlag)
        {
            string varName = entity.PropertyName;
            if (string.IsNullOrWhiteSpace(varName))
            {
                return null;
            }

            DataType d = null;

            if (entity.Data.ContainsKey("Type") && !string.IsNullOrEmpty(entity.Data["Type"]))
            {
                string type = entity.Data["Type"];
                // Type names are matched case-insensitively after trimming, and the 3D form
                // selects the array variant; e.g. " 3dtext " becomes an array StringDataType.
                if (type.ToUpper().Trim() == "Number".ToUpper() || type.ToUpper().Trim() == "3DNumber".ToUpper())
                {
                    d = new NullableNumberDataType();
                    d.IsArray = (type.ToUpper().Trim() == "3DNumber".ToUpper());
                }
                else if (type.ToUpper().Trim() == "YES/NO".ToUpper() || type.ToUpper().Trim() == "3DYES/NO".ToUpper())
                {
                    d = new NullableBooleanType();
                    d.IsArray = (type.ToUpper().Trim() == "3DYES/NO".ToUpper());
                }
                else if (type.ToUpper().Trim() == "Text".ToUpper() || type.ToUpper().Trim() == "3DText".ToUpper())
                {
                    d = new StringDataType();
                    d.IsArray = (type.ToUpper().Trim() == "3DText".ToUpper());
                }
                else if (type.ToUpper().Trim() == "List".ToUpper() || type.ToUpper().Trim() == "3DList".ToUpper())
                {
                    d = new ListDataType();
                    d.IsArray = (type.ToUpper().Trim() == "3DList".ToUpper());
                }
                else
                {
                    // A Type that is present but unrecognised is an error; it does not fall back
                    // to FindVariable.
                    throw new Exception(string.Format(LanguageHelper.GetString("VariableTypeUnknow"), entity.PropertyName));
                }
            }

            // Without a Type entry, or with an empty one, the type comes from the system or
            // parameter definitions; FindVariable's return value is not used here.
            if (d == null)
            {
                this.FindVariable(varName, out d);
            }
            if (d == null)
                throw new Exception(string.Format(LanguageHelper.GetString("VariableTypeUnknow"), varName));

            if (null== PropertyList)
                PropertyList=new  List<VBVariable >();
            VBVariable v = null;
            // Array types become a VBArrayVariable indexed by _ArrayIndexer; all other types
            // become a plain VBVariable.
            if (d.IsArray)
            {
                v = new VBArrayVariable(varName, d, _ArrayIndexer);
            }
            else
            {
                v = new VBVariable(varName, d);
            }
            v.Alias = entity.Alias;
            v.ValueRangeText = entity.ValueList ;
            v.IsGenAssignFlag = isGenAssignFlag;
            v.PropertyId = entity.ID;
            v.AllowReCalculate = entity.AllowReCalculate;
            v.Flag = entity.Flag;

            // Default stays null when the entity has no Default entry.
            v.Default = entity.Data.ContainsKey ("Default")?entity.Data["Default"]:null;

            this.PropertyList.Add(v);

            return v;
        }

        /// <summary>
        /// Sets dataType for a name and returns a flag: a system variable returns true at once,
        /// while a parameter returns its Loop value, or false when Loop is unset. Unknown names and
        /// unknown DataType strings throw.
        /// </summary>
        protected  bool FindVariable(string variable,out DataType dataType)
        {
            VBVariable v = SystemVariableList.GetSystemVariableList().FirstOrDefault(p => p.Name == variable);
            if (v != null)
            {
                dataType = v.Type;
                return true;
            }

            EpdParameterDto parameter = null;
            // The cache is checked first; on a miss the platform service is asked for the current
            // equipment type, and the result is not stored back into ParameterDic.
            if (FileData.Instance.ParameterDic.ContainsKey(variable))
            {
                parameter = FileData.Instance.ParameterDic[variable];
            }
            else
            {
                parameter = client.GetParameter(FileData.Instance.CurrentEquipmentType.ToString(), variable);
            }
            if (parameter == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("UseVariableNotDefinedInSystem"), variable));
            }
            // Same case-insensitive, trimmed type mapping as AddVariableProperty.
            if (parameter.DataType.ToUpper().Trim() == "Number".ToUpper() || parameter.DataType.ToUpper().Trim() == "3DNumber".ToUpper())
            {
                dataType = new NullableNumberDataType();
                dataType.IsArray = (parameter.DataType.ToUpper().Trim() == "3DNumber".ToUpper());
            }
            else if (parameter.DataType.ToUpper().Trim() == "YES/NO".ToUpper() || parameter.DataType.ToUpper().Trim() == "3DYES/NO".ToUpper())
            {
                dataType = new NullableBooleanType();
                dataType.IsArray = (parameter.DataType.ToUpper().Trim() == "3DYES/NO".ToUpper());
            }
            else if (parameter.DataType.ToUpper().Trim() == "Text".ToUpper() || parameter.DataType.ToUpper().Trim() == "3DText".ToUpper())
            {
                dataType = new StringDataType();
                dataType.IsArray = (parameter.DataType.ToUpper().Trim() == "3DText".ToUpper());
            }
            else if (parameter.DataType.ToUpper().Trim() == "List".ToUpper() || parameter.DataType.ToUpper().Trim() == "3DList".ToUpper())
            {
                dataType = new ListDataType();
                dataType.IsArray = (parameter.DataType.ToUpper().Trim() == "3DList".ToUpper());
            }
            else
            {
                throw new Exception(string.Format(LanguageHelper.GetString("VariableTypeUnknow"), variable));
            }
            if (parameter.Loop == null)
                return false ;
            else
                return parameter.Loop.Value;
        }

        #region ICompile 成员

        /// <summary>
        /// For each variable it emits the assign-flag member, then the property unless the name is
        /// a system key, then the value-range function; afterwards it adds every function and
        /// always returns true.
        /// </summary>
        public virtual bool Compile(VBClass VbClassEntity)
        {
            if (null != this.PropertyList)
            {
                foreach (VBVariable var in this.PropertyList)
                {
                    var.GenAssignFlagProperty(VbClassEntity);

                    if (!SystemKey.IsSystemKey(var.Name))
                    {
                        var.GenProperty(VbClassEntity);
                    }

                    var.GenInValueRangeFunction(VbClassEntity);
                }
            }

            if (null != this.FunctionList)
            {
                foreach (VBFunction var in this.FunctionList)
                {
                    VbClassEntity.AddFucntion(var);
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// One service client shared by all instances, read from DBServiceClient when the type is
        /// initialised.
        /// </summary>
        private static IPlatformService client = DBServiceClient.Instance.EGIPlatformService;
    }
}

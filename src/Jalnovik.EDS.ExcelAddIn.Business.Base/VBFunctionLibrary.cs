/*
 * Generates fragments of VB source text, mostly calls to helper routines of the generated code.
 * The value-to-string conversions pick their helper by data type, with suffix 1 for string types,
 * 2 for numbers, 3 for booleans and 4 for lists, plus an array form of each; any other type throws
 * a localized exception. Values or batch names starting with @ are emitted as VB expressions
 * rather than treated as literal values. The remaining members return fixed routine names or build
 * the input-parameter dictionary and the RunCalculationODS function signature.
 */
using System;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class VBFunctionLibrary
    {
        /// <summary>
        /// 行区域中是否存在空行.
        /// </summary>
        public static string IsAllNothing(string paramName)
        {
            // paramName is inserted verbatim, so it must already be valid VB text; compare
            // IsFrontOrRear, which emits its argument as a string literal.
            return string.Format("IsAllNothing({0})", paramName);
        }

        /// <summary>
        /// 循环体实现.
        /// </summary>
        public static string Settle3DLoop()
        {
            return "Settle3DLoop()";
        }

        /// <summary>
        /// 把若干Bom拷贝到BBom表中.
        /// </summary>
        public static string CopyTempBomToBom(string batch)
        {
            // Only one leading @ is removed: @B1 gives CopyTempBom(B1), and a null batch gives
            // CopyTempBom().
            return string.Format("CopyTempBom({0})", batch != null && batch.StartsWith("@") ? batch.Substring(1) : batch);
        }

        public static string BomValueToString(string value, PropDataType dataType)
        {
            // An @ prefix marks an expression: every leading @ is trimmed, so @x and @@x both give
            // _ValueToString(Function() x), with no decoration and no typed converter.
            if (!string.IsNullOrEmpty(value) && value.StartsWith("@"))
            {
                value = value.TrimStart('@');
                return string.Format(" _ValueToString(Function() {0})", value);
            }

            // Literal values are decorated for their data type first, then wrapped in the typed
            // converter; StringVariableOnly shares the string converter with String.
            value = ValueDecorator.Instance().DecorateBomValue(value, dataType);
            switch (dataType)
            {
                case PropDataType.String:
                case PropDataType.StringVariableOnly:
                    return string.Format("_Value_ToString_1({0})", value);
                case PropDataType.Number:
                    return string.Format("_Value_ToString_2({0})", value);
                case PropDataType.Boolean:
                    return string.Format("_Value_ToString_3({0})", value);
                default:
                    throw new Exception(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("VBConcreteClass_BomValueToStringUnKnowDataType"));
            }
        }

        /// <summary>
        /// 从输入框的字符串转为字符串,或者ListItem列表对象.
        /// </summary>
        public static string InputStringToValue(string value, DataType dataType)
        {
            // IsStringType is tested before the type checks, so every string-like type takes the
            // string path; within each type IsArray selects the Arr form, e.g. a number array x
            // gives _Value_To_NumberArr(x).
            if (dataType.IsStringType())
            {
                if (dataType.IsArray)
                    return string.Format("_Value_To_StringArr({0})", value);

                return string.Format("_Value_To_String({0})", value);
            }
            if (dataType is NullableNumberDataType)
            {
                if (dataType.IsArray)
                    return string.Format("_Value_To_NumberArr({0})", value);

                return string.Format("_Value_To_Number({0})", value);
            }
            if (dataType is NullableBooleanType)
            {
                if (dataType.IsArray)
                    return string.Format("_Value_To_BoolArr({0})", value);

                return string.Format("_Value_To_Bool({0})", value);
            }
            if (dataType is ListDataType)
            {
                if (dataType.IsArray)
                    return string.Format("_Value_To_ListArr({0})", value);

                return string.Format("_Value_To_List({0})", value);
            }

            // The message carries the raw value and the type's string form.
            throw new Exception(string.Format(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("VBConcreteClass_InputStringToValueUnKnowDataTypeVarDataType"),value, dataType.GetTypeString()));
        }

        /// <summary>
        /// 返回值为String类型,根据VB中的类型动态转换.
        /// </summary>
        public static string VariableToString(VBVariable variable)
        {
            // Arrays are passed whole, by their name without indexer, to the ArrayString helpers;
            // scalars use the name from GetFullName(true) with the typed ToString helpers.
            if (variable.Type.IsStringType())
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_1({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format("_Value_ToString_1({0})", variable.GetFullName(true));
                }
            }
            else if (variable.Type is NullableNumberDataType)
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_2({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format("_Value_ToString_2({0})", variable.GetFullName(true));
                }
            }
            else if (variable.Type is NullableBooleanType)
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_3({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format("_Value_ToString_3({0})", variable.GetFullName(true));
                }
            }
            else if (variable.Type is ListDataType)
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_4({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format("_Value_ToString_4({0})", variable.GetFullName(true));
                }
            }
            else
            {
                // Reached for any type outside the four handled ones; the message names the
                // variable and its type string.
                throw new Exception(string.Format(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("VBConcreteClass_VariableToStringUnKnowDataTypeVarDataType"),variable.Name, variable.Type.GetTypeString()));
            }
        }

        /// <summary>
        /// 返回值为String类型,根据VB中的类型动态转换,非标返回值为#TEXT#.
        /// </summary>
        public static string VariableToStringHaveUnstandrd(VBVariable variable)
        {
            // Unlike VariableToString, every scalar type goes through the single untyped
            // _ValueToString(Function() ...) wrapper, the same one BomValueToString emits for @
            // expressions; arrays keep the typed ArrayString helpers.
            if (variable.Type.IsStringType())
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_1({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format(" _ValueToString(Function() {0})", variable.GetFullName(true));
                }
            }
            else if (variable.Type is NullableNumberDataType)
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_2({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format(" _ValueToString(Function() {0})", variable.GetFullName(true));
                }
            }
            else if (variable.Type is NullableBooleanType)
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_3({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format(" _ValueToString(Function() {0})", variable.GetFullName(true));
                }
            }
            else if (variable.Type is ListDataType)
            {
                if (variable.Type.IsArray)
                {
                    return string.Format("_Value_ToArrayString_4({0})", (variable as VBArrayVariable).GetFullNameNoIndexer());
                }
                else
                {
                    return string.Format(" _ValueToString(Function() {0})", variable.GetFullName(true));
                }
            }
            else
            {
                throw new Exception(string.Format(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("VBConcreteClass_VariableToStringUnKnowDataTypeVarDataType"), variable.Name, variable.Type.GetTypeString()));
            }
        }

        public static string ArrayVariableSingleToString(VBArrayVariable variable)
        {
            // Converts one element of an array variable: GetFullName(true) is used as on the
            // scalar paths, and the element type picks converter 1 to 4.
            if (variable.Type.IsStringType())
                return string.Format("_Value_ToString_1({0})", variable.GetFullName(true));

            if (variable.Type is NullableNumberDataType)
                return string.Format("_Value_ToString_2({0})", variable.GetFullName(true));

            if (variable.Type is NullableBooleanType)
                return string.Format("_Value_ToString_3({0})", variable.GetFullName(true));

            if (variable.Type is ListDataType)
                return string.Format("_Value_ToString_4({0})", variable.GetFullName(true));

            // Unlike the variable overloads, this message names neither the variable nor its type.
            throw new Exception(Velririx.EDS.ExcelAddIn.LanguagePackage.LanguageHelper.GetString("VBConcreteClass_VariableToStringUnKnowDataType"));
        }

        /// <summary>
        /// 数组集合中是否每个元素都在指定的行区域中.
        /// </summary>
        public static string IsAllArrayElemInRange(VBArrayVariable arr)
        {
            // The range check is passed by AddressOf using the name held in
            // NameForInRangeFunction, so a function with that name must exist in the generated
            // code.
            return string.Format("IsInRange({0}, AddressOf {1})", arr.GetFullNameNoIndexer(), arr.NameForInRangeFunction.Name);
        }

        /// <summary>
        /// 从数组集合中,是否因查找Key
        /// </summary>
        public static string IsValueInArray(VBArrayVariable arr, string val)
        {
            // An NA key is emitted as the VB Nothing literal; any other key is decorated as a
            // condition value for the array's element type.
            if (SystemKey.IsNA(val))
            {
                return string.Format("IsContain({0}, Nothing)", arr.GetFullNameNoIndexer());
            }

            return string.Format("IsContain({0}, {1})", arr.GetFullNameNoIndexer(), ValueDecorator.Instance().DecorateConditionValue(val, arr.Type));
        }

        /// <summary>
        /// 输入参数的, 字典DicVariable, 这个要放在每个函数的最后一个参数.
        /// </summary>
        public static VBDictionaryVariable GetInputParamDic()
        {
            // A new instance is returned on each call; generated functions receive it under the
            // fixed name InputparamDic as a Dictionary(Of String, String).
            return new VBDictionaryVariable("InputparamDic", new ClassType("Dictionary(Of String, String)"));
        }

        /// <summary>
        /// 从输入框中取值: False:Left，True:Right
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public static string IsFrontOrRear(string paramName)
        {
            // The parameter name goes through VBCodeGenMisc.StringLiteral, so it is emitted as a
            // VB string literal, not as a variable reference.
            return string.Format("IsFrontOrRear({0})", VBCodeGenMisc.StringLiteral(paramName));
        }

        public static string Child_Is_FrontOrRear()
        {
            // Returns the bare name, with no call parentheses or arguments.
            return "Child_Is_FrontOrRear";
        }

        /// <summary>
        /// 获取函数实体
        /// </summary>
        /// <returns></returns> 
        public static VBFunction GetDelegateRanCalculationODS()
        {
            // The signature has an unnamed string parameter first and the input dictionary second,
            // keeping the dictionary last as GetInputParamDic requires.
            VBFunction v = new VBFunction("RunCalculationODS");
            v.AddParameter(new VBFunctionParam(new VBVariable("", new StringDataType())));
            v.AddParameter(new VBFunctionParam(GetInputParamDic()));
            return v;
        }

        /// <summary>
        /// 循环函数.
        /// @功能描述:在二维区域循环.
        /// </summary>
        public static string Loop3DNumber
        {
            // This and the following properties return fixed routine names as plain identifiers,
            // with no parentheses or arguments attached.
            get { return "Loop3DNumber"; }
        }

        /// <summary>
        /// 判断二维行区域是否在列区域的下方.
        /// </summary>
        public static string ISBOTTOM
        {
            get { return "ISBOTTOM"; }
        }

        /// <summary>
        /// 判断二维行区域是否在列区域的上方.
        /// </summary>
        public static string ISTOP
        {
            get { return "ISTOP"; }
        }
        /// <summary>
        /// 判断条件二维行区域是否在列区域的中间.
        /// </summary>
        public static string ISMIDDLE
        {
            get { return "ISMIDDLE"; }
        }

        /// <summary>
        /// 数组集合是否都在指定的行区域中.
        /// </summary>
        public static string ParaInRange
        {
            get { return "ParaInRange"; }
        }

        public static string SetCurArrayLength
        {
            get { return "SetCurArrayLength"; }
        }
        public static string CurArrayLength
        {
            get { return "CurArrayLength"; }
        }
    }
}

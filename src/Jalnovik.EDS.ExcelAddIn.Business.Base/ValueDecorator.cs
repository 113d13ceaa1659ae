/*
 * Converts raw cell text into VB source text for generated code: an @ prefix marks an expression
 * that is passed through without quotes, string values are quoted through StringLiteral, and NA is
 * left as is. DecorateBomValue switches on a PropDataType for BOM values, and
 * DecorateConditionValue uses a DataType for condition comparisons. The class holds no fields
 * besides its single static instance.
 */
using System;
using System.Text;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 值装饰者
    /// </summary>
    public class ValueDecorator
    {
        /// <summary>
        /// 获取单实例
        /// </summary>
        /// <returns>单实例</returns>
        public static ValueDecorator Instance()
        {
            // The one instance is created by the static field initializer and is shared, which
            // works because the class keeps no state.
            return _instance;
        }

        /// <summary>
        /// 装饰值
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="dataType">数据类型</param>
        /// <returns>值</returns>
        public string DecorateBomValue(string value, PropDataType dataType)
        {
            //表达式时不需要包装
            if (!string.IsNullOrEmpty(value) && value.StartsWith("@"))
            {
                // TrimStart removes every leading @, so "@@x" becomes "x".
                value = value.TrimStart(new char[] { '@' });
                return value;
            }

            switch (dataType)
            {
                case PropDataType.String:
                    if (!SystemKey.IsNA(value))
                    {
                        // Example: abc becomes "abc", while NA stays unquoted.
                        value = VBCodeGenMisc.StringLiteral(value);
                    }
                    break;
                case PropDataType.Boolean:
                case PropDataType.Number:
                case PropDataType.StringVariableOnly://无字符串常量的
                    // Null or empty text becomes Nothing before the @ check, so the StartsWith
                    // call below never sees null.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = VBCodeGenMisc.VBNull;
                    }
                    //兼容以前没有用@表达式标识的
                    if (value.StartsWith("@"))
                    {
                        value = value.TrimStart(new char[] { '@' });
                    }
                    break;
                default:
                    // Any other data type aborts with a localized exception.
                    throw new Exception(LanguageHelper.GetString("GenCodeMisc_VBTypeConverterMiscCallToStringUnKnowDataType"));
            }
            return value;
        }


        public string DecorateConditionValue(string value, DataType dataType)
        {
            if (value == null)
            {
                // Null becomes the text NA, not Nothing.
                return "NA";
            }
            // Empty text for a string type yields a pair of quotes, and it returns here so that
            // StringLiteral never sees empty text.
            if (value == "" && dataType.IsStringType())
            {
                return "\"\"";
            }

            //表达式时不需要包装
            if (value.StartsWith("@"))
            {
                value = value.TrimStart(new char[] { '@' });
            }
            else if (dataType.IsStringType())
            {
                if (!SystemKey.IsNA(value))
                {
                    // Non-string types skip quoting, so for example 5 is returned unchanged.
                    value = VBCodeGenMisc.StringLiteral(value);
                }
            }

            return value;
        }

        /// <summary>
        /// 单实例
        /// </summary>
        private static ValueDecorator _instance = new ValueDecorator();
    }
}

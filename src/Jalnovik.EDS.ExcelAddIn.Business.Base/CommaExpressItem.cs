/*
 * Turns one item of a comma-separated condition text into a generated VB logic factor that tests
 * the item's variable. The abstract base holds the variable, the raw item text and a multi-level
 * loop flag, and each subclass reports its kind and builds its factor in GenLogicExpression. The
 * single-value item either compares the variable with one value or, for the all and else keywords,
 * checks that it lies in its range. The interval item parses text such as [1,5) into bounds and
 * inclusivity, then joins up to two comparisons with And. Callers must set Variable and Text
 * before generating, because both are read without checks.
 */
using System;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 逗号分隔表达式中的一项
    /// </summary>
    public abstract class CommaExpressItem
    {
        /// <summary>
        /// 生成逻辑表达式
        /// </summary>
        /// <returns></returns>
        public abstract VBLogicFactor GenLogicExpression();

        /// <summary>
        /// 获取项的类型
        /// </summary>
        /// <returns></returns>
        public virtual CommaExpressItemType GetItemType()
        {
            // The base kind is Unknown, and each subclass overrides it.
            return CommaExpressItemType.Unknown;
        }

        /// <summary>
        /// 对应的变量
        /// </summary>
        public VBVariable Variable
        {
            get;
            set;
        }

        /// <summary>
        /// 项的文本
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// 是否处于多层循环中
        /// </summary>
        public bool IsLoop3D
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 单值项
    /// </summary>
    public class CommaSingleItem : CommaExpressItem
    {
        /// <summary>
        /// 获取项的类型
        /// </summary>
        /// <returns></returns>
        public override CommaExpressItemType GetItemType()
        {
            return CommaExpressItemType.SingleValueItem;
        }

        /// <summary>
        /// 生成逻辑表达式
        /// </summary>
        /// <returns></returns>
        public override VBLogicFactor GenLogicExpression()
        {
            // The result is null when Variable is not an array variable, and that picks one of the
            // three code paths below.
            VBArrayVariable arrayVariable = Variable as VBArrayVariable;
            //全部或者其他：判断取值在范围内
            if (SystemKey.IsAll(Text) || SystemKey.IsElse(Text))
            {
                // The all and else keywords match any value inside the variable's allowed range
                // rather than one literal, so the result is a range check instead of an equality.
                VBAnd andFactor = new VBAnd();
                // Outside a multi-level loop the whole array is tested: it must not be Nothing,
                // and every element must be in range, both inside the same And.
                if (arrayVariable != null && !IsLoop3D)
                {
                    andFactor.AddItem(new VBLogicTextFactor(VBCodeGenMisc.NotEqualNA(arrayVariable.GetFullNameNoIndexer())));
                    andFactor.AddItem(new VBLogicTextFactor(VBFunctionLibrary.IsAllArrayElemInRange(arrayVariable)));
                }
                else if (arrayVariable != null)
                {
                    // Inside a multi-level loop only the element reached through the current array
                    // visitor is range-checked.
                    andFactor.AddItem(new VBLogicTextFactor(Variable.GenCallInRangeFunction(arrayVariable.GetArrayVisitor())));
                }
                else
                {
                    andFactor.AddItem(new VBLogicTextFactor(Variable.GenCallInRangeFunction(Variable.GetFullName(true))));
                }
                return andFactor;
            }

            if (arrayVariable != null)
            {
                if (IsLoop3D)
                {
                    // NA becomes an "is Nothing" test on the current element rather than a
                    // comparison with a quoted value.
                    if (SystemKey.IsNA(Text))
                    {
                        return new VBLogicTextFactor(VBCodeGenMisc.EqualNA(arrayVariable.GetArrayVisitor()));
                    }
                    string arrayValue = ValueDecorator.Instance().DecorateConditionValue(Text, Variable.Type);
                    return new VBLogicTextFactor(VBCodeGenMisc.Equal(arrayVariable.GetArrayVisitor(), arrayValue));
                }
                // Outside a loop the test is whether Text occurs among the array's elements, and
                // Text is passed as written, without ValueDecorator.
                return new VBLogicTextFactor(VBFunctionLibrary.IsValueInArray(arrayVariable, Text));
            }

            // From here the variable is a scalar.
            if (SystemKey.IsNA(Text))
            {
                return new VBLogicTextFactor(VBCodeGenMisc.EqualNA(Variable.GetFullName(true)));
            }
            string value = ValueDecorator.Instance().DecorateConditionValue(Text, Variable.Type);
            // The value is decorated by the variable's type, so for a string-typed variable and
            // Text abc the comparison receives the quoted literal "abc", while a number type keeps
            // the text as written.
            return new VBLogicTextFactor(VBCodeGenMisc.Equal(Variable.GetFullName(true), value));
        }
    }

    /// <summary>
    /// 连续区间项，如 [1,5)
    /// </summary>
    public class CommaContinousRangeItem : CommaExpressItem
    {
        /// <summary>
        /// 左侧是否包含等于
        /// </summary>
        public bool LeftEqual
        {
            get;
            set;
        }

        /// <summary>
        /// 右侧是否包含等于
        /// </summary>
        public bool RightEqual
        {
            get;
            set;
        }

        /// <summary>
        /// 左边界
        /// </summary>
        public string Left
        {
            get;
            set;
        }

        /// <summary>
        /// 右边界
        /// </summary>
        public string Right
        {
            get;
            set;
        }

        /// <summary>
        /// 获取项的类型
        /// </summary>
        /// <returns></returns>
        public override CommaExpressItemType GetItemType()
        {
            return CommaExpressItemType.ContinousRangeItem;
        }

        /// <summary>
        /// 生成逻辑表达式
        /// </summary>
        /// <returns></returns>
        public override VBLogicFactor GenLogicExpression()
        {
            // Parse runs on every call, so Left, Right, LeftEqual and RightEqual are always
            // overwritten from Text, and values assigned to them directly do not survive.
            Parse(Text);
            VBAnd andFactor = new VBAnd();
            string condition;
            // A bound whose first character SystemKey treats as a dollar sign is open and emits no
            // comparison. The first character is read directly, so an empty bound text throws
            // here.
            if (!SystemKey.IsDollar(Left[0]))
            {
                if (LeftEqual)
                {
                    // Example: "[1,5)" on a numeric variable gives name >= 1 from this branch and
                    // name < 5 from the right branch, joined by And.
                    condition = VBCodeGenMisc.GreaterEqual(Variable.GetFullName(true), ValueDecorator.Instance().DecorateConditionValue(Left, Variable.Type));
                }
                else
                {
                    condition = VBCodeGenMisc.Greater(Variable.GetFullName(true), ValueDecorator.Instance().DecorateConditionValue(Left, Variable.Type));
                }
                andFactor.AddItem(new VBLogicTextFactor(condition));
            }
            if (!SystemKey.IsDollar(Right[0]))
            {
                if (RightEqual)
                {
                    condition = VBCodeGenMisc.LessEqual(Variable.GetFullName(true), ValueDecorator.Instance().DecorateConditionValue(Right, Variable.Type));
                }
                else
                {
                    condition = VBCodeGenMisc.Less(Variable.GetFullName(true), ValueDecorator.Instance().DecorateConditionValue(Right, Variable.Type));
                }
                andFactor.AddItem(new VBLogicTextFactor(condition));
            }
            // When both bounds are open, a literal True keeps the And from being empty, so the
            // item matches every value.
            if (andFactor.ItemList.Count == 0)
            {
                andFactor.AddItem(new VBLogicTextFactor("True"));
            }
            return andFactor;
        }

        /// <summary>
        /// 解析区间文本
        /// </summary>
        /// <param name="temp">区间文本</param>
        protected virtual void Parse(string temp)
        {
            try
            {
                // Inclusivity on the left is decided by whether the opening character is the
                // bracket that SystemKey.IsLeftMidBracket accepts.
                LeftEqual = SystemKey.IsLeftMidBracket(temp[0]);
                // Both the ASCII comma and the full-width comma are accepted, and the first one
                // found splits the bounds.
                int commaIndex = temp.IndexOfAny(new char[] { ',', '，' });
                // Left is the text between the opening character and the comma. With no comma the
                // index is -1, Substring gets a negative length and throws, and the catch below
                // reports it.
                Left = temp.Substring(1, commaIndex - 1).Trim();
                // The first closing character of any of the four kinds ends the right bound, and
                // SystemKey.IsRightMidBracket decides whether it counts as inclusive.
                int bracketIndex = temp.IndexOfAny(new char[] { ']', '】', ')', '）' });
                RightEqual = SystemKey.IsRightMidBracket(temp[bracketIndex]);
                // Example "[1,5)": commaIndex is 2 and Left is "1"; bracketIndex is 4, so
                // Substring(3, 1) gives Right "5".
                Right = temp.Substring(commaIndex + 1, bracketIndex - commaIndex - 1).Trim();
            }
            catch (Exception ex)
            {
                // Any failure while parsing, including index errors from malformed text, is
                // rethrown as a plain Exception. Its localized message carries the interval text
                // and the original exception's string.
                throw new Exception(string.Format(LanguageHelper.GetString("ParseExpression_IntervalStringFormatError"), temp, ex.ToString()));
            }
        }
    }
}

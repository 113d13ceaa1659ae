using System;
using Jalnovik.EDS.ExcelAddIn.Core.Utils;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.ViewException;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    /// <summary>
    /// 代码生成类型，如赋值、判断语句，以及加引号，处理异常等方法的集合
    /// </summary>
    public class VBCodeGenMisc
    {
        /// <summary>
        /// 空值
        /// </summary>
        public const String VBNull = "Nothing";

        /// <summary>
        /// 数组
        /// </summary>
        public const String ARRAY = "Array";

        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>赋值语句</returns>
        public static String Assigment(String left, String right)
        {
            //VBCODE不支持NA值，替换成VBNull
            if (SystemKey.IsNA(right))
            {
                right = VBNull;
            }
            return left + "=" + right;
        }

        /// <summary>
        /// 给属性赋值时，记录属性是否被修改过
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>赋值语句</returns>
        public static String AssigmentValue(String left, String right, string alias = null)
        {
            //VBCODE不支持NA值，替换成VBNull
            if (SystemKey.IsNA(right))
            {
                right = VBNull;
            }

            // Indexed targets such as "Arr(2)" keep their index. The isset flag is always named
            // from the text before the first bracket.
            int firstBracketIndex = left.IndexOf('(');
            if (firstBracketIndex >= 0)
            {
                string leftNoPara = left.Substring(0, firstBracketIndex);
                if (!string.IsNullOrEmpty(alias))
                {
                    string newLeft = alias + left.Substring(firstBracketIndex);
                    // With alias "B", left "Arr(2)" and right "x" this gives SetValue(Me.B(2),
                    // Me.__Arrisset,Function() x,"Arr(2)").
                    return string.Format(@"SetValue(Me.{0}, Me.__{2}isset,Function() {1},""{3}"")", newLeft, right, leftNoPara, left);
                }
                else
                {
                    // Left "Arr(2)" and right "x" give SetValue(Me.Arr(2),
                    // Me.__Arrisset,Function() x,"Arr(2)").
                    return string.Format(@"SetValue(Me.{0}, Me.__{2}isset,Function() {1},""{0}"")", left, right, leftNoPara);
                }
            }

            // Plain names target the "__" member unless an alias is given. Left "Len" and right
            // "x" give SetValue(Me.__Len, Me.__Lenisset,Function() x,"Len").
            return string.Format(@"SetValue(Me.{0}, Me.__{2}isset,Function() {1},""{2}"")", string.IsNullOrEmpty(alias) ? "__" + left : alias, right, left);
        }

        /// <summary>
        /// Wraps the pair in an AssigmentValue(...) call. As in Assigment, NA on the right becomes
        /// Nothing.
        /// </summary>
        public static String AssigmentValue2(String left, String right)
        {
            //VBCODE不支持NA值，替换成VBNull
            if (SystemKey.IsNA(right))
            {
                right = VBNull;
            }

            return string.Format(@"AssigmentValue({0},{1})", left, right);
        }

        /// <summary>
        /// 是否参数属性被修改过
        /// </summary>
        /// <param name="paraName"></param>
        /// <returns></returns>
        public static string IsParaSetProperty(string paraName)
        {
            // Must produce the same "__{name}isset" member name that AssigmentValue passes to
            // SetValue.
            return string.Format(@"__{0}isset", paraName);
        }

        /// <summary>
        /// 重新定义数组的长度
        /// </summary>
        /// <param name="arrayName"></param>
        /// <returns></returns>
        public static string RedimArrayLength(string arrayName)
        {
            // VB Redim takes the upper bound, so subtracting 1 gives Loop3DNumber elements. For
            // example, 5 gives Redim a(4), with indices 0 to 4.
            return String.Format("Redim {0}(Loop3DNumber - 1)", arrayName);
        }

        /// <summary>
        /// 重新定义数组的长度，长度变量由个数决定
        /// </summary>
        /// <param name="arrayName"></param>
        /// <param name="lengthPara"></param>
        /// <returns></returns>
        public static string RedimArrayLength(string arrayName, string lengthPara)
        {
            // Same upper-bound rule, with the element count taken from lengthPara.
            return String.Format("Redim {0}({1} - 1)", arrayName, lengthPara);
        }

        /// <summary>
        /// 相等
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String Equal(String left, String right)
        {
            return string.Format("Equal({0},{1})", left, right);
        }

        /// <summary>
        /// IF判断是否为Array
        /// </summary>
        /// <param name="left">判断条件</param>
        /// <returns>判断语句</returns>
        public static string IsArray(string left)
        {
            // BinaryExp puts spaces around the middle part, giving "IsArray( x )".
            return BinaryExp("IsArray(", left, ")");
        }

        /// <summary>
        /// 是空
        /// </summary>
        /// <param name="left">左</param>
        /// <returns>判断语句</returns>
        public static String EqualNA(String left)
        {
            // Emits "x is Nothing"; NotEqualNA emits "x IsNot Nothing".
            return BinaryExp(left, "is", VBNull);
        }

        /// <summary>
        /// 小于
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String Less(String left, String right)
        {
            return BinaryExp(left, "<", right);
        }

        /// <summary>
        /// 小于等于
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String LessEqual(String left, String right)
        {
            return BinaryExp(left, "<=", right);
        }

        /// <summary>
        /// 大于
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String Greater(String left, String right)
        {
            return BinaryExp(left, ">", right);
        }

        /// <summary>
        /// 大于等于
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String GreaterEqual(String left, String right)
        {
            return BinaryExp(left, ">=", right);
        }

        /// <summary>
        /// 不相等
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String NotEqual(String left, String right)
        {
            return BinaryExp(left, "<>", right);
        }

        /// <summary>
        /// 不等于空
        /// </summary>
        /// <param name="left">左</param>
        /// <returns>判断语句</returns>
        public static String NotEqualNA(String left)
        {
            return BinaryExp(left, "IsNot", VBNull);
        }

        /// <summary>
        /// 取反
        /// </summary>
        /// <param name="content">内容</param>
        /// <returns>判断语句</returns>
        public static string Not(string content)
        {
            return BinaryExp("Not(", content, ")");
        }

        /// <summary>
        /// 二元表达式
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="op">操作符</param>
        /// <param name="right">右</param>
        /// <returns>判断语句</returns>
        public static String BinaryExp(String left, String op, String right)
        {
            // Operands are inserted verbatim with single spaces and no added parentheses, so
            // callers must bracket compound operands themselves.
            return string.Format("{0} {1} {2}", left, op, right);
        }

        /// <summary>
        /// 加引号
        /// </summary>
        /// <param name="literal">文本</param>
        /// <returns>字符串</returns>
        public static String StringLiteral(String literal)
        {
            // Null and empty both become the empty VB string literal "".
            if (string.IsNullOrEmpty(literal))
            {
                return "\"\"";
            }
            //去掉头尾是“”号的
            literal = literal.Trim(new char[] { '\"' });
            //”号变双引号
            string tmp = literal.Replace("\"", "\"\"");
            // All leading and trailing quotes are removed, not just one pair, and inner quotes are
            // doubled. For example, "a"b" becomes "a""b", and text made only of quotes ends up as
            // "".
            return "\"" + tmp + "\"";
        }

        /// <summary>
        /// 字符串是否以某字符开头
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string StringStartWith(string key, string value)
        {
            // key is placed inside the quotes as is, while value is inserted as an expression.
            return string.Format(@"""{0}"".StartsWith({1})",key,value);
        }

        /// <summary>
        /// 根据行列获得异常信息 
        /// </summary>
        /// <param name="row">行</param>
        /// <param name="column">列</param>
        /// <param name="text">文本</param>
        /// <returns>行 + 列 + text</returns>
        public static String GetExceptionText(int row, int column, String text)
        {
            // Row and column are joined with no separator, e.g. row 3, column 4 and text "x" give
            // "34x".
            return row.ToString() + column + text;
        }

        /// <summary>
        /// 获取设置BOM项的值控制语句
        /// </summary>
        /// <param name="bomProperty"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static String GetSetBomItemValueText(string bomProperty, String expression)
        {
            // bomProperty appears once unquoted and once quoted, and one leading "@" is removed
            // from the expression. ("Len", "@A+1") gives SetBomItemValue(BomItem, Len, Function()
            // A+1, "Len"), and a null expression leaves the lambda body empty.
            return string.Format("SetBomItemValue(BomItem," + " {0}," + " Function() {1}" + ", \"" + "{0}" + "\")", bomProperty,
                expression == null ? null
                : expression.StartsWith("@") ? expression.Substring(1, expression.Length - 1) : expression);
        }
    }
}

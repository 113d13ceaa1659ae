/*
 * Collects the variable references from an expression in one of two ways, chosen by
 * SystemOption.CheckExpTypeAndFormat. When the option is set, GetAllParameters runs
 * ExpressionTokenizer and returns its identifier names. Otherwise, GetExpList scans
 * comma-separated entries for '@' markers and returns the text that follows them. Null or empty
 * input to GetAllParameters gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Commons.Config;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class ParseExpressionHelper
    {
        public List<string> GetConfigParameters(string exp)
        {
            return !SystemOption.CheckExpTypeAndFormat ? GetExpList(exp) : GetAllParameters(exp);
        }

        /// <summary>
        /// 获得表达式中所有的变量
        /// </summary>
        /// <param name="exp">表达式</param>
        /// <returns>表达式中的变量</returns>
        public List<string> GetAllParameters(string exp)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(exp))
            {
                var parser = new ExpressionTokenizer(exp);
                list = parser.GetParameters().ToList();
            }
            return list;
        }

        public List<string> GetExpList(string value)
        {
            // Special operators are removed before splitting on commas. The pieces are trimmed and
            // passed through CollectPartValueList, and its result is what the loop scans.
            var list = ConvertHelper.CollectPartValueList(ConvertHelper.RemoveSpecialOperator(value).Split(',').Select(p => p.Trim()).ToList());
            List<string> temp = new List<string>();
            foreach (var v in list)
            {
                // Entries without '@' hold no reference and are skipped.
                if (string.IsNullOrEmpty(v) || !v.Contains('@'))
                {
                    continue;
                }
                //比较表达式
                //15<=@0.Weight+@1.Weight<=16
                //NOT(20<=@07.Weight+@08.Weight+@09.Weight+@10.Weight<=21)
                //1<=@CHD07.Weight+@BRD08.Weight+@NDA09.Weight+@GDS10.Weight<=2
                //[1,@CHD07.Weight+@BRD08.Weight+@NDA09.Weight+@GDS10.Weight] 
                //(@CHD07.Weight+@BRD08.Weight+@NDA09.Weight+@GDS10.Weight,30] 
                if (v.StartsWith("(") || v.StartsWith("["))
                {
                    // Interval entries must split into exactly a lower and an upper part. Any
                    // other count, such as three parts, makes the entry ignored.
                    List<string> pp = v.Split(',').Select(p => p.Trim()).ToList();
                    if (pp.Count != 2)
                    {
                        continue;
                    }
                    string firstParameter = pp[0];
                    string secondParameter = pp[1];
                    // For the lower bound, the text from the first '@' to the end is kept and the
                    // leading '@' is removed, so '(@A.Weight' gives 'A.Weight'.
                    if (!string.IsNullOrEmpty(firstParameter) && firstParameter.Contains('@'))
                    {
                        var index = firstParameter.IndexOf('@');
                        var length = firstParameter.Length - index;
                        string newString = firstParameter.Substring(index, length);
                        string newField = newString.TrimStart(new char[] { '@' });
                        if (!string.IsNullOrEmpty(newField))
                        {
                            temp.Add(newField);
                        }
                    }
                    if (!string.IsNullOrEmpty(secondParameter) && secondParameter.Contains('@'))
                    {
                        var index = secondParameter.IndexOf('@');
                        string newString;
                        // The upper bound is cut at the first ')' or, failing that, at the first
                        // ']'. So '@B.Weight]' gives 'B.Weight'; with neither character present,
                        // the text runs to the end.
                        if (secondParameter.Contains(')'))
                        {
                            var length = secondParameter.IndexOf(')') - index;
                            newString = secondParameter.Substring(index, length);
                        }
                        else if (secondParameter.Contains(']'))
                        {
                            var length = secondParameter.IndexOf(']') - index;
                            newString = secondParameter.Substring(index, length);

                        }
                        else
                        {
                            var length = secondParameter.Length - index;
                            newString = secondParameter.Substring(index, length);
                        }

                        if (string.IsNullOrEmpty(newString))
                        {
                            continue;
                        }
                        string newField = newString.TrimStart(new char[] { '@' });
                        if (string.IsNullOrEmpty(newField))
                        {
                            continue;
                        }
                        temp.Add(newField);
                    }
                }
                else
                {
                    // Other entries keep everything from the first '@' onward. So
                    // '15<=@0.Weight+@1.Weight<=16' yields the single string
                    // '0.Weight+@1.Weight<=16', not two separate names.
                    var index = v.IndexOf('@');
                    var length = v.Length - index;
                    string newString = v.Substring(index, length);
                    if (!string.IsNullOrEmpty(newString))
                    {
                        // TrimStart removes every leading '@', so '@@X' becomes 'X'.
                        string newField = newString.TrimStart(new char[] { '@' });
                        if (!string.IsNullOrEmpty(newField))
                        {
                            temp.Add(newField);
                        }
                    }
                }
            }
            return temp;
        }
    }
}

/*
 * Base types for code generation: a CodeGenUnit returns its text from GenCode, and a
 * StringAfterEffect rewrites the text of one item. Helper joins the text of a list of units. The
 * plain overload skips null items and ends each item with a line break. The overload that takes an
 * effect appends each transformed item with no separator.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public abstract class CodeGenUnit
    {
        public abstract string GenCode();
    }

    public abstract class StringAfterEffect
    {
        public abstract string DoForItem(string input);
    }


    class Helper<T> where T:CodeGenUnit
    {
        public static string GenCode(List<T> list)
        {
            StringBuilder b = new StringBuilder();
            foreach (var a in list)
            {
                if (a==null)
                {
                    continue;
                }
                b.AppendLine(a.GenCode());
            }

            return b.ToString();
        }

        public static string GenCode(List<T> list, StringAfterEffect effect)
        {
            StringBuilder b = new StringBuilder();
            foreach (var a in list)
            {
                b.Append(effect.DoForItem(a.GenCode()));
            }

            return b.ToString();
        }
    }
}

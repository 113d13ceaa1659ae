using System;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;

namespace Jalnovik.EDS.ExcelAddIn.FunctionLibrary
{
    /// <summary>
    /// Formula functions that take a lambda (FormulaSpecialAnalyze inserts Function(ITEM,INDEX) / Function(PARA,INDEX)).
    /// A VB standard module, so the generated VB calls them unqualified through "Imports ...FunctionLibrary".
    /// </summary>
    [StandardModule]
    public static class ListFunctions
    {
        /// <summary>
        /// First item of the list for which the condition holds, Nothing if none.
        /// </summary>
        public static string LISTFIND(EpdList list, Func<string, int, bool> condition)
        {
            return list.Where(condition).FirstOrDefault();
        }

        /// <summary>
        /// Number of items of the list for which the condition holds.
        /// </summary>
        public static double? LISTCOUNT(EpdList list, Func<string, int, bool> condition)
        {
            return list.Where(condition).Count();
        }

        /// <summary>
        /// The only item for which the condition holds; Nothing when none or several hold.
        /// </summary>
        public static string LISTFINDSINGLEVALUE(EpdList list, Func<string, int, bool> condition)
        {
            var found = list.Where(condition).Take(2).ToList();
            return found.Count == 1 ? found[0] : null;
        }

        /// <summary>
        /// Computes each element of a 3-D parameter from the element (PARA) and its index.
        /// </summary>
        public static TResult[] CALCULATE3D<T, TResult>(T[] para, Func<T, int, TResult> calculate)
        {
            return para.Select(calculate).ToArray();
        }

        /// <summary>
        /// Compares each element of a 3-D parameter (PARA) at its index; Yes/No per element.
        /// </summary>
        public static bool?[] COMPARE3D<T>(T[] para, Func<T, int, bool?> compare)
        {
            return para.Select(compare).ToArray();
        }
    }
}

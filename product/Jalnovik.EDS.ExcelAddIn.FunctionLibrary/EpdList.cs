using System.Collections.Generic;
using System.Linq;

namespace Jalnovik.EDS.ExcelAddIn.FunctionLibrary
{
    /// <summary>
    /// Value of a "List" parameter: a list of texts, written as "a,b,c".
    /// </summary>
    public class EpdList : List<string>
    {
        public const char Separator = ',';

        public EpdList()
        {
        }

        public EpdList(IEnumerable<string> items)
            : base(items)
        {
        }

        public static EpdList Parse(string text)
        {
            return new EpdList(text.Split(Separator).Select(o => o.Trim()));
        }

        public override string ToString()
        {
            return string.Join(Separator.ToString(), this);
        }
    }
}

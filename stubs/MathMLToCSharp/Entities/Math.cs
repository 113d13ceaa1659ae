// Stand-in for the third-party MathMLToCSharp library (not on NuGet): turns the MathML of a formula cell into a VB expression.
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MathMLToCSharp.Entities
{
    /// <summary>
    /// A MathML &lt;math&gt; element; writes it as a bare VB expression (no declarations, no ';').
    /// </summary>
    public class Math : IBuildable
    {
        private readonly XElement element;

        public Math(XElement element)
        {
            this.element = element;
        }

        public void Visit(StringBuilder sb, BuildContext bc)
        {
            WriteChildren(sb, element);
        }

        /// <summary>
        /// Writes one MathML element (the MathML namespace, if any, is ignored).
        /// </summary>
        private static void Write(StringBuilder sb, XElement e)
        {
            XElement[] args = e.Elements().ToArray();
            switch (e.Name.LocalName)
            {
                case "mn":
                case "mi":
                case "mtext":
                    sb.Append(e.Value.Trim());
                    break;
                case "mo":
                    sb.Append(Operator(e.Value.Trim()));
                    break;
                case "mfrac":
                    WriteGroup(sb, args[0]);
                    sb.Append("/");
                    WriteGroup(sb, args[1]);
                    break;
                case "msup":
                    WriteGroup(sb, args[0]);
                    sb.Append("^");
                    WriteGroup(sb, args[1]);
                    break;
                case "msqrt":
                    sb.Append("Math.Sqrt(");
                    WriteChildren(sb, e);
                    sb.Append(")");
                    break;
                case "mroot":
                    WriteGroup(sb, args[0]);
                    sb.Append("^(1/");
                    WriteGroup(sb, args[1]);
                    sb.Append(")");
                    break;
                case "mfenced":
                    // the arguments, split by the separator (',' unless the separators attribute says otherwise)
                    string separator = ((string)e.Attribute("separators") ?? ",").Trim();
                    sb.Append("(");
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(separator.Length > 0 ? separator.Substring(0, 1) : string.Empty);
                        }

                        Write(sb, args[i]);
                    }

                    sb.Append(")");
                    break;
                default:
                    // math, mrow, mstyle and other containers: their children in order
                    WriteChildren(sb, e);
                    break;
            }
        }

        private static void WriteChildren(StringBuilder sb, XElement e)
        {
            foreach (XElement child in e.Elements())
            {
                Write(sb, child);
            }
        }

        /// <summary>
        /// Writes an element in brackets, e.g. the parts of a fraction or power.
        /// </summary>
        private static void WriteGroup(StringBuilder sb, XElement e)
        {
            sb.Append("(");
            Write(sb, e);
            sb.Append(")");
        }

        /// <summary>
        /// The VB text of a MathML operator.
        /// </summary>
        private static string Operator(string op)
        {
            switch (op)
            {
                case "\u00D7": // ×
                case "\u00B7": // ·
                case "\u22C5": // ⋅
                case "\u2062": // invisible times
                    return "*";
                case "\u00F7": // ÷
                    return "/";
                case "\u2212": // −
                    return "-";
                case "\u2061": // function application
                    return string.Empty;
                default:
                    return op;
            }
        }
    }
}

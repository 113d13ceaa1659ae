// Stand-in for the third-party MathMLToCSharp library (not on NuGet): turns the MathML of a formula cell into a VB expression.
using System.Xml.Linq;

namespace MathMLToCSharp
{
    /// <summary>
    /// Reads a MathML &lt;math&gt; element.
    /// </summary>
    public static class Parser
    {
        public static Entities.Math Parse(XElement element)
        {
            return new Entities.Math(element);
        }
    }
}

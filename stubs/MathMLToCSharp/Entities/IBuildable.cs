// Stand-in for the third-party MathMLToCSharp library (not on NuGet): turns the MathML of a formula cell into a VB expression.
using System.Text;

namespace MathMLToCSharp.Entities
{
    /// <summary>
    /// A MathML node that writes itself as expression text.
    /// </summary>
    public interface IBuildable
    {
        void Visit(StringBuilder sb, BuildContext bc);
    }
}

// Stand-in for the third-party MathMLToCSharp library (not on NuGet): turns the MathML of a formula cell into a VB expression.

namespace MathMLToCSharp
{
    /// <summary>
    /// Context of one conversion (no options are needed here).
    /// </summary>
    public sealed class BuildContext
    {
    }
}

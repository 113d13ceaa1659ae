using System;

namespace Microsoft.VisualBasic.CompilerServices
{
    /// <summary>
    /// Marks ListFunctions as a VB standard module, so generated VB calls its functions unqualified.
    /// VB compilers recognise the attribute by its full name; declaring it here keeps this assembly free of
    /// Microsoft.VisualBasic.dll, which Mono does not ship at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class StandardModuleAttribute : Attribute
    {
    }
}

using System;
using System.IO;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Puts the repository's stubs/ folder (which holds the vbnc stand-in that Mono's VBCodeProvider runs) on PATH once.
    /// </summary>
    internal static class VbCompiler
    {
        private static readonly object gate = new object();
        private static bool ready;

        public static void EnsureOnPath()
        {
            // The lock makes parallel tests prepend stubs only once.
            lock (gate)
            {
                if (ready)
                {
                    return;
                }
                // CodeBase, not Location: xunit runs a shadow copy of the test assembly.
                var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(VbCompiler).Assembly.CodeBase).LocalPath));
                // If no ancestor holds stubs/vbnc, Parent becomes null and the loop throws.
                while (!File.Exists(Path.Combine(dir.FullName, "stubs", "vbnc")))
                {
                    dir = dir.Parent;
                }
                // Prepending puts this vbnc ahead of any other on this process's PATH.
                Environment.SetEnvironmentVariable("PATH", Path.Combine(dir.FullName, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
                ready = true;
            }
        }
    }
}

/*
 * Compiles generated VB source into a DLL with the CodeDOM VBCodeProvider and maps compiler errors
 * back to spreadsheet ranges. Complier writes the script and builds temppart.dll in a folder under
 * the application base directory. It references framework assemblies plus three add-in DLLs that
 * must sit in that directory. Each error is located by FindAnnotationFlagInfo, which searches
 * upward from the error line for the nearest "<Annotation>:" comment. ComplierAndGetDll compiles
 * into a fresh GUID folder, returns the DLL bytes and then deletes the folder.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;
using Jalnovik.EDS.ExcelAddIn.Commons.View;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CompileTool
    {
        public string CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public const string OptionStrict = "Option Strict On";
        /// <summary>
        /// Group 1 is the range name and groups 2 and 3 are X and Y. The text "&lt;Annotation&gt;:
        /// RangeName : Limitation, RowRange: X=5 Y=12" yields "Limitation", 5 and 12.
        /// </summary>
        public static Regex regexAnnotation = new Regex("<Annotation>:\\s*RangeName\\s*:(.*),\\s*RowRange\\s*:\\s*X=(\\d+)\\s*Y=(\\d+)");
        public static Regex regexAnnotationStart = new Regex("<Annotation>:");

        public bool Complier(string script, out List<ErrorInformation> ErrorInformations, string dirName)
        {
            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName)))
            {
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName));
            }
            // The source is saved as tempScipt.txt next to the output DLL in the same folder.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName, "tempScipt.txt"), script);
            string partdllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName, "temppart.dll");
            Dictionary<string, string> providerOptions = new Dictionary<string, string>();
            // CompilerVersion v4.0 selects the .NET 4 VB compiler for this provider.
            providerOptions.Add("CompilerVersion", "v4.0");
            CodeGeneratorOptions opt = new CodeGeneratorOptions();
            VBCodeProvider loVBCodeProvider = new VBCodeProvider(providerOptions);
            System.CodeDom.Compiler.CompilerParameters loCompilerParams = new System.CodeDom.Compiler.CompilerParameters();
            loCompilerParams.GenerateExecutable = false;
            // partdllPath is already rooted, so Path.Combine returns it unchanged and
            // CurrentDirectory has no effect here.
            loCompilerParams.OutputAssembly = Path.Combine(CurrentDirectory, partdllPath);
            // The old DLL is removed so that the existence check after a clean compile reflects
            // this run only.
            if (File.Exists(loCompilerParams.OutputAssembly))
            {
                File.Delete(loCompilerParams.OutputAssembly);
            }
            loCompilerParams.IncludeDebugInformation = true;
            loCompilerParams.ReferencedAssemblies.Add("System.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Core.dll");
            loCompilerParams.ReferencedAssemblies.Add("mscorlib.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Xml.dll");
            loCompilerParams.ReferencedAssemblies.Add("Microsoft.VisualBasic.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Deployment.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Drawing.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Net.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Management.dll");
            loCompilerParams.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            loCompilerParams.ReferencedAssemblies.Add(Path.Combine(CurrentDirectory, "Jalnovik.EDS.ExcelAddIn.Business.RunItemBase.dll"));
            loCompilerParams.ReferencedAssemblies.Add(Path.Combine(CurrentDirectory, "Jalnovik.EDS.ExcelAddIn.FunctionLibrary.dll"));
            loCompilerParams.ReferencedAssemblies.Add(Path.Combine(CurrentDirectory, "Jalnovik.EDS.ExcelAddIn.Core.dll"));

            string compilerOptions = "/optimize";
            loCompilerParams.GenerateInMemory = false;
            loCompilerParams.WarningLevel = 3;
            // Warnings never fail the build, and only non-warning errors are reported below.
            loCompilerParams.TreatWarningsAsErrors = false;
            loCompilerParams.CompilerOptions = compilerOptions;

            try
            {
                CompilerResults loCompiled = loVBCodeProvider.CompileAssemblyFromSource(loCompilerParams, script);

                ErrorInformations = new List<ErrorInformation>();
                if (loCompiled.Errors.HasErrors)
                {
                    // CompilerError.Line is 1-based, so after splitting on '\n' the error line
                    // sits at index Line - 1.
                    String[] strCodes = script.Split(new char[] { '\n' });
                    foreach (CompilerError err in loCompiled.Errors)
                    {
                        if (!err.IsWarning)
                        {
                            ErrorInformations.Add(this.FindAnnotationFlagInfo(strCodes, err));
                        }
                    }
                    return false;
                }
                else
                {
                    // A compile that reports no errors but leaves no DLL returns false with an
                    // empty error list.
                    if (!File.Exists(loCompilerParams.OutputAssembly))
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private ErrorInformation FindAnnotationFlagInfo(String[] arrCodes, CompilerError error)
        {
            string errText = error.ErrorText;
            int rowStart = -1;
            int rowEnd = -1;
            string rangeName = string.Empty;
            string text = string.Empty;
            // A leading "Option Strict On" is cut from the error text, so only the rest of the
            // message is reported.
            if (errText.StartsWith(OptionStrict))
            {
                errText = errText.Substring(OptionStrict.Length);
            }
            if (error.Line > 1)
            {
                text = arrCodes[error.Line - 1];
                for (int i = error.Line - 1; i >= 0; i--)
                {
                    // The search stops at the first annotation above the error. If that annotation
                    // does not fully match, the defaults are kept and no earlier annotation is
                    // tried.
                    if (regexAnnotationStart.IsMatch(arrCodes[i]))
                    {
                        Match match = regexAnnotation.Match(arrCodes[i]);
                        if (!match.Success)
                        {
                            break;
                        }
                        rangeName = match.Groups[1].Value.Trim();
                        rowStart = int.Parse(match.Groups[2].Value.Trim());
                        rowEnd = int.Parse(match.Groups[3].Value.Trim());
                        break;
                    }
                }
            }
            // Columns are given as -1, so only the start and end rows identify the location.
            return new ErrorInformation(new ViewRange(new ViewRange(rowStart, -1), new ViewRange(rowEnd, -1)), rangeName, errText, text);
        }

        public bool ComplierAndGetDll(string script, out List<ErrorInformation> ErrorInformations, out byte[] data)
        {
            data = null;
            // A new GUID folder keeps each call's script and DLL apart from other compiles.
            string path = Guid.NewGuid().ToString();
            string partdllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path, "temppart.dll");
            try
            {
                if (this.Complier(script, out ErrorInformations, path))
                {
                    // The bytes are read before the finally block deletes the folder.
                    data = File.ReadAllBytes(partdllPath);
                    return true;
                }
                return false;
            }
            finally
            {
                // Errors while deleting are swallowed, so they never replace the compile result or
                // an exception from the compile. The folder may then be left behind.
                try
                {
                    if (Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)))
                    {
                        Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path), true);
                    }
                }
                catch (Exception)
                {

                }
            }
        }
    }
}

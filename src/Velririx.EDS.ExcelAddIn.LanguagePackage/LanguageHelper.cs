using System.Collections.Generic;
using System.IO;

namespace Velririx.EDS.ExcelAddIn.LanguagePackage
{
    /// <summary>
    /// Message texts by key, read once from the LanguageTexts.txt resource of this assembly
    /// (one "key=text" a line; {0}, {1}… are filled by the callers).
    /// </summary>
    public static class LanguageHelper
    {
        private static readonly Dictionary<string, string> texts = Load();

        /// <summary>
        /// The text of a key; an unknown key returns the key itself.
        /// </summary>
        public static string GetString(string key)
        {
            string text;
            return texts.TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Load()
        {
            var result = new Dictionary<string, string>();
            var stream = typeof(LanguageHelper).Assembly.GetManifestResourceStream(typeof(LanguageHelper).Namespace + ".LanguageTexts.txt");
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int index = line.IndexOf('=');
                    if (index > 0)
                    {
                        result[line.Substring(0, index)] = line.Substring(index + 1);
                    }
                }
            }
            return result;
        }
    }
}

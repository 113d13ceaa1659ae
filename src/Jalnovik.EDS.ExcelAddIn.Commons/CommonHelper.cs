using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// Calls the public methods of data readers created by reflection.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// Calls reader.SetDependData(dicDepend).
        /// </summary>
        public static void SetDependData(object reader, Dictionary<string, object> dicDepend)
        {
            Invoke(reader, "SetDependData", new object[] { dicDepend });
        }

        /// <summary>
        /// Calls reader.FindEntitySheetRowRange(): the sheet row range (X = first, Y = last row) of each entity.
        /// </summary>
        public static List<Point> FindEntitySheetRowRange(object reader)
        {
            return Invoke(reader, "FindEntitySheetRowRange", new object[] { }) as List<Point>;
        }

        private static object Invoke(object reader, string methodName, object[] parameters)
        {
            MethodInfo m = reader.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
            if (m == null)
            {
                throw new Exception(string.Format(LanguageHelper.GetString("MethodNotFindNameIs"), methodName));
            }
            return m.Invoke(reader, parameters);
        }
    }
}

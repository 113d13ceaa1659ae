// Stand-in for Microsoft Excel, the add-in's host, which cannot run here: it opens a real .xlsx workbook with
// EPPlus and fills the product's sheet shadows from the workbook's cells and defined names, nothing more.
using System.IO;
using Jalnovik.EDS.ExcelAddIn.Commons.Interface;
using OfficeOpenXml;

namespace ExcelHost
{
    public static class ExcelApplication
    {
        /// <summary>
        /// Opens the workbook and fills the shadow of each of its sheets.
        /// </summary>
        public static void OpenWorkbook(string path)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                foreach (var sheet in package.Workbook.Worksheets)
                {
                    var shadow = ExcelSheetShadow.Instance(sheet.Name);
                    shadow.Clear();
                    if (sheet.Dimension != null)
                    {
                        foreach (var cell in sheet.Cells[sheet.Dimension.Address])
                        {
                            shadow.SetCell(cell.Start.Row, cell.Start.Column, cell.Text);
                        }
                    }
                    foreach (var name in sheet.Names)
                    {
                        AddRange(name);
                    }
                }
                foreach (var name in package.Workbook.Names)
                {
                    AddRange(name);
                }
            }
        }

        private static void AddRange(ExcelNamedRange name)
        {
            ExcelSheetShadow.Instance(name.Worksheet.Name).SetRange(name.Name, name.Start.Row, name.Start.Column,
                name.End.Row - name.Start.Row + 1, name.End.Column - name.Start.Column + 1);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelHost;
using Jalnovik.EGI.PlatformService.Contract.Dto;
using OfficeOpenXml;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.Tests
{
    /// <summary>
    /// Builds a small design workbook with EPPlus and opens it through the Excel stand-in.
    /// </summary>
    internal class TestWorkbook
    {
        private readonly ExcelPackage package = new ExcelPackage();
        private readonly ExcelWorksheet sheet;

        public TestWorkbook(string sheetName)
        {
            sheet = package.Workbook.Worksheets.Add(sheetName);
        }

        /// <summary>
        /// Writes the rows (null leaves a cell empty) from the given top-left cell and names the block.
        /// </summary>
        public TestWorkbook Range(string name, int row, int column, params string[][] rows)
        {
            // The name spans every row and the widest row, so rows of 2 and 3 cells written from
            // (1, 1) name A1:C2. An empty rows array makes Max throw.
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    sheet.Cells[row + i, column + j].Value = rows[i][j];
                }
            }
            package.Workbook.Names.Add(name, sheet.Cells[row, column, row + rows.Length - 1, column + rows.Max(r => r.Length) - 1]);
            return this;
        }

        /// <summary>
        /// Names a block of cells without writing to them.
        /// </summary>
        public TestWorkbook Name(string name, int row, int column, int rows, int columns)
        {
            package.Workbook.Names.Add(name, sheet.Cells[row, column, row + rows - 1, column + columns - 1]);
            return this;
        }

        public void Open()
        {
            // A random name gives each saved workbook its own temp file.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            package.SaveAs(new FileInfo(path));
            ExcelApplication.OpenWorkbook(path);
            // The file is removed once OpenWorkbook returns; if that call throws, the file stays
            // behind.
            File.Delete(path);
        }

        /// <summary>
        /// A range configuration read by the named reader class of this library; columns are "Name" or "Name:Title",
        /// a leading '*' marks the ID column.
        /// </summary>
        public static EpdRangeInfoDto Config(string name, string sheetName, string readerClass, params string[] columns)
        {
            return new EpdRangeInfoDto
            {
                RangeFullInfo = new EpdRangeFullInfoDto
                {
                    Name = name,
                    FindName = name,
                    SheetName = sheetName,
                    ReaderAssembly = "Jalnovik.EDS.ExcelAddIn.Business.Base",
                    ReaderClass = "Jalnovik.EDS.ExcelAddIn.Business.Base." + readerClass
                },
                ColumnInfoList = columns.Select(c =>
                {
                    // Only leading asterisks are stripped and text after a second colon is
                    // dropped: "*Id:Key" gives Name "Id", both titles "Key", IsIDColumn 1.
                    var parts = c.TrimStart('*').Split(':');
                    return new EpdColumnConfigDto
                    {
                        Name = parts[0],
                        ExcelChsDesc = parts.Length > 1 ? parts[1] : parts[0],
                        ExcelEnDesc = parts.Length > 1 ? parts[1] : parts[0],
                        IsIDColumn = c.StartsWith("*") ? 1 : 0
                    };
                }).ToList()
            };
        }

        /// <summary>
        /// Marks the named columns as entity properties (IsCorrespondMember = 1).
        /// </summary>
        public static EpdRangeInfoDto Members(EpdRangeInfoDto config, params string[] columns)
        {
            // Names that match no column are ignored; columns not named keep their current value.
            config.ColumnInfoList.Where(c => columns.Contains(c.Name)).ToList().ForEach(c => c.IsCorrespondMember = 1);
            return config;
        }

        /// <summary>
        /// Gives the range a condition column "Condition", one cell per condition, and its result columns.
        /// </summary>
        public static EpdRangeInfoDto Conditions(EpdRangeInfoDto config, int propCount, string results = null)
        {
            // With results omitted, ResultColumnNameList stays null.
            config.RangeCondition = new EpdRangeConditionDto { ColumnName = "Condition", Offset = 0, MaxPropCount = propCount, PerPropExcelCol = 1, ResultColumnNameList = results };
            return config;
        }

        public static string[] Row(params string[] cells)
        {
            return cells;
        }
    }
}

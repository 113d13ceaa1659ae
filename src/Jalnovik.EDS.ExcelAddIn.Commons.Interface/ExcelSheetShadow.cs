using System.Collections.Generic;
using System.Drawing;

namespace Jalnovik.EDS.ExcelAddIn.Commons.Interface
{
    /// <summary>
    /// In-memory copy of a worksheet: its cell texts and its named ranges. The host fills it from Excel;
    /// the readers only read it.
    /// </summary>
    public class ExcelSheetShadow
    {
        private static readonly Dictionary<string, ExcelSheetShadow> sheets = new Dictionary<string, ExcelSheetShadow>();

        private readonly Dictionary<Point, string> cells = new Dictionary<Point, string>();

        private ExcelSheetShadow()
        {
        }

        /// <summary>
        /// Named ranges of the sheet in sheet coordinates (X = first column, Y = first row, Width = columns, Height = rows, 1-based).
        /// </summary>
        internal Dictionary<string, Rectangle> Ranges { get; } = new Dictionary<string, Rectangle>();

        /// <summary>
        /// The shadow of the named sheet (created empty on first use).
        /// </summary>
        public static ExcelSheetShadow Instance(string sheetName)
        {
            ExcelSheetShadow sheet;
            if (!sheets.TryGetValue(sheetName, out sheet))
            {
                sheet = new ExcelSheetShadow();
                sheets.Add(sheetName, sheet);
            }
            return sheet;
        }

        /// <summary>
        /// Empties the sheet: its cells and its named ranges.
        /// </summary>
        public void Clear()
        {
            cells.Clear();
            Ranges.Clear();
        }

        /// <summary>
        /// Sets the text of a cell (1-based sheet row and column); null or "" empties it.
        /// </summary>
        public void SetCell(int row, int column, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                cells.Remove(new Point(column, row));
            }
            else
            {
                cells[new Point(column, row)] = text;
            }
        }

        /// <summary>
        /// Adds or replaces a named range of the sheet.
        /// </summary>
        public void SetRange(string name, int startRow, int startColumn, int rowCount, int columnCount)
        {
            Ranges[name] = new Rectangle(startColumn, startRow, columnCount, rowCount);
        }

        /// <summary>
        /// The named range, or null when the sheet has no range of that name.
        /// </summary>
        public ExcelRangeShadow GetRange(string rangeName)
        {
            Rectangle area;
            if (rangeName == null || !Ranges.TryGetValue(rangeName, out area))
            {
                return null;
            }
            return new ExcelRangeShadow(this, rangeName, area);
        }

        /// <summary>
        /// Text of a cell by sheet position, null when the cell is empty.
        /// </summary>
        internal string GetCell(int row, int column)
        {
            string text;
            return cells.TryGetValue(new Point(column, row), out text) ? text : null;
        }
    }
}

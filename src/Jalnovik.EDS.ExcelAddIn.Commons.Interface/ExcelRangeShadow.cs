using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalnovik.EDS.ExcelAddIn.Commons.Interface
{
    /// <summary>
    /// In-memory view of a named range of an ExcelSheetShadow. Rows and columns are 1-based; an empty cell
    /// or a cell outside the range reads as null.
    /// </summary>
    public class ExcelRangeShadow
    {
        private readonly ExcelSheetShadow sheet;

        private readonly Rectangle area;

        internal ExcelRangeShadow(ExcelSheetShadow sheet, string name, Rectangle area)
        {
            this.sheet = sheet;
            this.area = area;
            InnerRanges = sheet.Ranges
                .Where(o => o.Key != name && area.Contains(o.Value))
                .ToDictionary(o => o.Key, o => o.Value);
        }

        /// <summary>
        /// Sheet row of the range's first row.
        /// </summary>
        public int StartRow
        {
            get { return area.Top; }
        }

        /// <summary>
        /// Sheet column of the range's first column.
        /// </summary>
        public int StartColumn
        {
            get { return area.Left; }
        }

        public int RowCount
        {
            get { return area.Height; }
        }

        public int ColumnCount
        {
            get { return area.Width; }
        }

        /// <summary>
        /// The named ranges lying inside this range, in sheet coordinates
        /// (X = first column, Y = first row, Width = columns, Height = rows).
        /// </summary>
        public Dictionary<string, Rectangle> InnerRanges { get; private set; }

        /// <summary>
        /// Cell text by position in the range (row 1, column 1 = top-left cell).
        /// </summary>
        public string this[int row, int column]
        {
            get { return GetCellDataByRangePos(row, column); }
        }

        /// <summary>
        /// Cell text by position in the range (row 1, column 1 = top-left cell).
        /// </summary>
        public string GetCellDataByRangePos(int row, int column)
        {
            return GetCellDataBySheetPos(StartRow + row - 1, StartColumn + column - 1);
        }

        /// <summary>
        /// Cell text by sheet position.
        /// </summary>
        public string GetCellDataBySheetPos(int row, int column)
        {
            if (!area.Contains(column, row))
            {
                return null;
            }
            return sheet.GetCell(row, column);
        }

        /// <summary>
        /// The flag of a cell: the name of the inner named range whose top-left cell it is (the largest one
        /// when several start there), or null.
        /// </summary>
        public string GetCellFlagBySheetPos(int row, int column)
        {
            return InnerRanges
                .Where(o => o.Value.Top == row && o.Value.Left == column)
                .OrderByDescending(o => o.Value.Width * o.Value.Height)
                .Select(o => o.Key)
                .FirstOrDefault();
        }
    }
}

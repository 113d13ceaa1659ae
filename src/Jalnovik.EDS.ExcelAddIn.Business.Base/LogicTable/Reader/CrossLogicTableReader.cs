/*
 * Reads a cross-shaped logic table from the cached sheet cells and produces one ConditionResult
 * for each pair of data row and result column. Condition titles sit in two places: in rows above a
 * title row that carries the result type, and in columns left of the first result column on that
 * row. GetTableConditions calls FindTitlesAndValidRows, which picks the widest, then tallest,
 * condition range and hands it to FindVertAndHorzTitles to find the title row, the first result
 * column and both title lists. The valid rows and columns derived from these are then crossed to
 * read conditions and results.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using System;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader
{
    public class CrossLogicTableReader : LogicTableReaderBase
    {
        /// <summary>
        /// Title text and column for each column left of VertTitleColumnIndex, read from the title
        /// row; every data row takes one condition value from each of these columns.
        /// </summary>
        public List<KeyValuePair<string, int>> HorzTitleList { get; set; }
        /// <summary>
        /// Title text and row for each row above HorzTitleRowIndex, read one ColumnGap left of
        /// VertTitleColumnIndex; every valid column takes one condition value from each of these
        /// rows.
        /// </summary>
        public List<KeyValuePair<string, int>> VertTitleList { get; set; }
        /// <summary>
        /// Row on which the result type was found in the second-last column of the chosen range;
        /// data rows start right below it.
        /// </summary>
        public int HorzTitleRowIndex { get; set; }
        /// <summary>
        /// First column, stepping by ColumnGap from the range's left edge, whose cell on the title
        /// row matches the result type; it is also the first valid column.
        /// </summary>
        public int VertTitleColumnIndex { get; set; }
        public List<int> ValidRowIndex { get; set; }
        /// <summary>
        /// Result columns from VertTitleColumnIndex onward, spaced by ColumnGap; each one starts a
        /// block of result cells, one per table type.
        /// </summary>
        public List<int> ValidColumnIndex { get; set; }

        public CrossLogicTableReader(string tableType) : base(tableType)
        {
            this.HorzTitleList = new List<KeyValuePair<string, int>>();
            this.VertTitleList = new List<KeyValuePair<string, int>>();
            this.ValidRowIndex = new List<int>();
            this.ValidColumnIndex = new List<int>();
        }
        private bool FindVertAndHorzTitles1()
        {
            var tableColumnIndex = TableLeftTopCornerColumn;
            var tableRowIndex = TableLeftTopCornerRow;

            this.VertTitleColumnIndex = tableColumnIndex;
            var horzTitleColumnIndex = tableColumnIndex + ColumnGap;
            int rowCount = 0;
            bool horzTitleFound = false;

            while (rowCount < this.MaxRowCount)
            {
                string vertTitle = TempCache.GetCellDataBySheetPos(tableRowIndex,
                                                                   tableColumnIndex);
                if (!string.IsNullOrEmpty(vertTitle))
                {
                    string valueHorzTitle = TempCache.GetCellDataBySheetPos(tableRowIndex,
                                                                            horzTitleColumnIndex);
                    if (string.IsNullOrEmpty(valueHorzTitle) ||
                        CurrentTableTypes.ToList().Exists(s => s.StartsWith("R:") ? valueHorzTitle.ToUpper().StartsWith("R:") : s.ToUpper() == valueHorzTitle.ToUpper()))
                    {
                        horzTitleFound = true;
                        this.HorzTitleRowIndex = tableRowIndex;
                        this.HorzTitleList.Add(new KeyValuePair<string, int>(vertTitle, tableColumnIndex));
                        break;
                    }
                    else
                    {
                        this.VertTitleList.Add(new KeyValuePair<string, int>(vertTitle, tableRowIndex));

                    }
                }
                else
                {
                    return false;
                }

                rowCount++;
                tableRowIndex++;
            }
            if (!horzTitleFound)
            {
                return false;
            }

            return true;
        }

        private bool FindVertAndHorzTitles2()
        {
            var tableColumnIndex = TableLeftTopCornerColumn;
            var tableRowIndex = TableLeftTopCornerRow;

            int rowCount = 0;
            while (rowCount < this.MaxRowCount)
            {
                string horzTitle = TempCache.GetCellDataBySheetPos(tableRowIndex, tableColumnIndex);

                if (!string.IsNullOrEmpty(horzTitle))
                {
                    break;
                }

                rowCount++;
                tableRowIndex++;
            }

            if (rowCount >= this.MaxRowCount)
            {
                return false;
            }

            this.HorzTitleRowIndex = tableRowIndex;

            tableRowIndex = TableLeftTopCornerRow;
            int columnCount = 0;

            while (columnCount < this.MaxColumnCount)
            {
                string vertTitle = TempCache.GetCellDataBySheetPos(tableRowIndex, tableColumnIndex);
                if (!string.IsNullOrEmpty(vertTitle))
                {
                    break;
                }

                columnCount += ColumnGap;
                tableColumnIndex += ColumnGap;
            }

            if (columnCount >= this.MaxColumnCount)
            {
                return false;
            }

            this.VertTitleColumnIndex = tableColumnIndex;

            tableRowIndex = TableLeftTopCornerRow;
            for (; tableRowIndex < this.HorzTitleRowIndex; tableRowIndex++)
            {
                string cv = TempCache.GetCellDataBySheetPos(tableRowIndex, this.VertTitleColumnIndex);
                VertTitleList.Add(new KeyValuePair<string, int>(cv, tableRowIndex));
            }

            tableColumnIndex = TableLeftTopCornerColumn;
            while (tableColumnIndex <= this.VertTitleColumnIndex)
            {
                string hv = TempCache.GetCellDataBySheetPos(this.HorzTitleRowIndex, tableColumnIndex);
                HorzTitleList.Add(new KeyValuePair<string, int>(hv, tableColumnIndex));
                tableColumnIndex += ColumnGap;
            }

            string horzValue = TempCache.GetCellDataBySheetPos(this.HorzTitleRowIndex,
                                                               this.VertTitleColumnIndex + ColumnGap);

            return true;
        }
        /// <summary>
        /// Locates the title row and first result column inside rect and fills both title lists, or
        /// returns false with the lists unfilled. Example with ColumnGap 1 and rect Left 1, Top 1,
        /// Width 6, Height 5: rows 1 to 4 are checked in column 5; if row 3 matches, rows 1 and 2
        /// are vertical title rows. Row 3 is then checked from column 1; if column 3 matches first,
        /// columns 1 and 2 are horizontal title columns.
        /// </summary>
        private bool FindVertAndHorzTitles(Rectangle rect)
        {
            #region 初始化数据
            // Rectangle.Right is one past the last column, so this is the range's last column and
            // cIndex the one before it, where the result type label is expected.
            var columnIndex = rect.Right - 1;
            var currentTableType = this.CurrentTableTypes[0];
            var cIndex = columnIndex - 1;

            var rowIndex = rect.Top;
            List<int> tempVRows = new List<int>();
            List<int> tempVColumns = new List<int>();
            #endregion

            //找水平标题行
            for (rowIndex = rect.Top; rowIndex <= rect.Bottom - 2; rowIndex++)
            {
                // Scanning stops at Bottom - 2, so the range's last row can never be the title
                // row; each row checked before a match is kept as a vertical title row.
                var ev = TempCache.GetCellDataBySheetPos(rowIndex, cIndex);
                // A type starting with "R:" matches any non-empty cell starting with "R:" in any
                // case; any other type must equal the cell exactly, case included.
                if (currentTableType.StartsWith("R:") ? (!string.IsNullOrEmpty(ev) && ev.ToUpper().StartsWith("R:"))
                                                      : ev == currentTableType)
                {
                    #region 复合横向条件时，确定横坐标轴
                    if (!string.IsNullOrEmpty(ev) && ev.ToUpper().StartsWith("R:"))
                    {
                        // When the cell right of the matched one also starts with "R:", both
                        // labels are joined as "first/second" into CurrentTableType.
                        var ev1 = TempCache.GetCellDataBySheetPos(rowIndex, cIndex + 1);
                        if (ev1 != null && ev1.ToUpper().StartsWith("R:"))
                        {
                            this.CurrentTableType = ev + "/" + ev1;
                        }
                    }

                    #endregion

                    this.HorzTitleRowIndex = rowIndex;
                    break;
                }
                else
                {
                    tempVRows.Add(rowIndex);
                }
            }

            //找出垂直项目坐标
            for (columnIndex = rect.Left; columnIndex <= rect.Right - 1; )
            {
                // rowIndex is the title row when the first scan matched; otherwise it is Bottom -
                // 1 and the check below returns false.
                var ev = TempCache.GetCellDataBySheetPos(rowIndex, columnIndex);
                if (currentTableType.StartsWith("R:") ? (!string.IsNullOrEmpty(ev) && ev.ToUpper().StartsWith("R:"))
                                                      : ev == currentTableType)
                {
                    this.VertTitleColumnIndex = columnIndex;
                    break;
                }
                else
                {
                    tempVColumns.Add(columnIndex);
                }
                columnIndex += ColumnGap;
            }

            if (rowIndex > rect.Bottom - 2 || columnIndex > rect.Right - 1)
            {
                return false;
            }

            foreach (var r in tempVRows)
            {
                // Vertical title names come from the column one ColumnGap left of the first result
                // column.
                string v = TempCache.GetCellDataBySheetPos(r, this.VertTitleColumnIndex - ColumnGap);
                VertTitleList.Add(new KeyValuePair<string, int>(v, r));
            }

            foreach (var c in tempVColumns)
            {
                string v = TempCache.GetCellDataBySheetPos(this.HorzTitleRowIndex, c);
                HorzTitleList.Add(new KeyValuePair<string, int>(v, c));
            }

            return true;
        }

        /// <summary>
        /// Chooses the table's main condition range, derives its usable width and height, finds the
        /// titles, then lists data rows and result columns; it fills nothing when no range
        /// qualifies or no titles are found.
        /// </summary>
        private void FindTitlesAndValidRows()
        {
            var tableColumnIndex = TableLeftTopCornerColumn;
            var tableRowIndex = TableLeftTopCornerRow;
            #region 查找行和对应列集合

            // Candidates are cached inner ranges named with one of five condition prefixes, whose
            // top-left lies at or beyond the table's corner and whose last row is within
            // MaxRowCount rows of the table's top.
            var innerRects = (from o in TempCache.InnerRanges
                              where (o.Key.StartsWith((ConditionRangeNamePrefix.SingleColumnConditionValue).ToString()) ||
                                        o.Key.StartsWith((ConditionRangeNamePrefix.MultipleColumnConditionValue).ToString())
                                        || o.Key.StartsWith((ConditionRangeNamePrefix.SinglePoint).ToString())
                                        || o.Key.StartsWith((ConditionRangeNamePrefix.ConditionColumnForIgnoreAll).ToString())
                                        || o.Key.StartsWith((ConditionRangeNamePrefix.ConditionInColumn).ToString()))
                                         && o.Value.Top >= tableRowIndex
                                         && o.Value.Left >= tableColumnIndex
                                         && (o.Value.Bottom - 1 <= tableRowIndex + this.MaxRowCount - 1)
                              select o).ToList();
            var width = this.MaxColumnCount;
            var height = this.MaxRowCount;

            #endregion

            #region 获取首行，首列
            bool success = true;
            if (innerRects.Any())
            {
                var innerRect = innerRects.OrderByDescending(o => o.Value.Width).ThenByDescending(o => o.Value.Height).First();
                width = innerRect.Value.Width;
                // Height is one short of the range height unless the row at table top + range
                // height - 1 has a non-empty cell in the first width columns. Example: range
                // height 5 and table top 10 check row 14; if it is blank, height stays 4.
                height = innerRect.Value.Height - 1;
                for (int i = tableColumnIndex; i < width + tableColumnIndex; i++)
                {
                    string tmp = TempCache.GetCellDataBySheetPos(tableRowIndex + innerRect.Value.Height - 1, i);
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        height = height + 1;
                        break;
                    }
                }
                success = FindVertAndHorzTitles(innerRect.Value);
            }
            else
            {
                return;
            }

            if (!success)
            {
                return;
            }

            #endregion

            #region 获取行和对应的列

            // rowCount counts from the table's top including the title row, so data rows run up to
            // table top + height - 1. Example: top 10, title row 12, height 5: rowCount starts at
            // 3 and rows 13 and 14 are added.
            var rowCount = HorzTitleRowIndex - TableLeftTopCornerRow + 1;
            tableRowIndex = HorzTitleRowIndex + 1;
            while (rowCount < height)
            {
                this.ValidRowIndex.Add(tableRowIndex);
                rowCount++;
                tableRowIndex++;
            }

            //获取横向的坐标
            tableRowIndex = TableLeftTopCornerRow;
            // columnCount is the first result column's offset from the table's left edge, so
            // columns are added until it reaches width. Example: left 1, first result column 3,
            // width 6: ColumnGap 1 gives columns 3 to 6, ColumnGap 2 gives 3 and 5.
            var columnCount = VertTitleColumnIndex - TableLeftTopCornerColumn;
            tableColumnIndex = VertTitleColumnIndex;
            while (columnCount < width)
            {
                this.ValidColumnIndex.Add(tableColumnIndex);
                columnCount = columnCount + ColumnGap;
                tableColumnIndex = tableColumnIndex + ColumnGap;
            }

            #endregion
        }

        /// <summary>
        /// Returns null when either title list is empty, which covers every case where the search
        /// gave up; otherwise one result per valid row and valid column, possibly none.
        /// </summary>
        public override List<ConditionResult> GetTableConditions()
        {
            FindTitlesAndValidRows();

            if (this.HorzTitleList.Count < 1 || this.VertTitleList.Count < 1)
            {
                return null;
            }

            //生成条件
            var cl = new List<ConditionResult>();

            var currentTableType = CurrentTableTypes.ToList();
            var endIndex = currentTableType.Count();

            for (var i = 0; i < this.ValidRowIndex.Count; i++)
            {
                var rowIndex = this.ValidRowIndex[i];
                //解析y值
                List<CustomKeyValuePair> yValues = new List<CustomKeyValuePair>();
                // Row conditions depend only on the row, so they are built once and the same
                // objects go into every column's result.
                foreach (var kcm in this.HorzTitleList)
                {
                    var value = TempCache.GetCellDataBySheetPos(rowIndex, kcm.Value);

                    var tempKvP = new CustomKeyValuePair(kcm.Key, value);
                    tempKvP.KeyPoint = GetCoordInSelf(HorzTitleRowIndex, kcm.Value);
                    tempKvP.ValuePoint = GetCoordInSelf(rowIndex, kcm.Value);
                    yValues.Add(tempKvP);
                }

                for (int j = 0; j < this.ValidColumnIndex.Count; j++)
                {
                    var result = new ConditionResult();
                    result.RowIndex = rowIndex;
                    var columnIndex = ValidColumnIndex[j];
                    foreach (var kcm in this.VertTitleList)
                    {
                        string value = TempCache.GetCellDataBySheetPos(kcm.Value, columnIndex);

                        var tempKvP = new CustomKeyValuePair(kcm.Key, value);
                        // The key point is the title cell one ColumnGap left of
                        // VertTitleColumnIndex; the value is where that title row meets the
                        // current column.
                        tempKvP.KeyPoint = GetCoordInSelf(kcm.Value, VertTitleColumnIndex - ColumnGap);
                        tempKvP.ValuePoint = GetCoordInSelf(kcm.Value, columnIndex);

                        result.Conditions.Add(tempKvP);
                    }

                    foreach (var item in yValues)
                    {
                        result.Conditions.Add(item);
                    }

                    // Results come from consecutive columns starting at the valid column, one per
                    // table type and keyed by that type. Example: two types at column 5 read
                    // columns 5 and 6 of the current row.
                    for (int le = 0; le < endIndex; le++)
                    {
                        var value = TempCache.GetCellDataBySheetPos(rowIndex, columnIndex + le);
                        var tempKvP = new CustomKeyValuePair(currentTableType[le], value);
                        tempKvP.ValuePoint = GetCoordInSelf(rowIndex, columnIndex + le);
                        result.Results.Add(tempKvP);
                    }

                    cl.Add(result);
                }
            }

            return cl;
        }
    }
}

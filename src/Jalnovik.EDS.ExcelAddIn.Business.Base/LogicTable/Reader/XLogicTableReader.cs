/*
 * Reads a table whose top row holds one title per column and turns each data row below it into a
 * ConditionResult. FindTitlesAndValidRows sizes the table from its widest range, sorts the top-row
 * cells into condition columns and result columns, and lists the data rows. GetTableConditions
 * then reads each data row against those columns. FindTitlesAndValidRows is virtual, so subclasses
 * can change how columns and rows are found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader
{
    public class XLogicTableReader : LogicTableReaderBase
    {
        /// <summary>
        /// Result title mapped to its column; titles found on the sheet are stored upper-cased, and
        /// the constructor may seed extra entries.
        /// </summary>
        protected Dictionary<string, int> ResultRangeList { get; set; }

        public List<KeyValuePair<string, int>> TitleList { get; set; }

        public List<int> ValidRowIndex { get; set; }

        public XLogicTableReader(string tableType, Dictionary<string, int> additonalResult)
            : base(tableType)
        {
            if (additonalResult != null)
            {
                // The passed dictionary itself is kept, so result columns found later are added to
                // the caller's dictionary as well.
                this.ResultRangeList = additonalResult;
            }
            else
            {
                this.ResultRangeList = new Dictionary<string, int>();
            }

            this.TitleList = new List<KeyValuePair<string, int>>();
            ValidRowIndex = new List<int>();
        }

        /// <summary>
        /// Returns null when no condition column was found; otherwise one result per row in
        /// ValidRowIndex, with conditions from every title column and results from every entry in
        /// ResultRangeList.
        /// </summary>
        public override List<ConditionResult> GetTableConditions()
        {
            FindTitlesAndValidRows();

            if (this.TitleList.Count < 1)
            {
                return null;
            }

            //处理行数据
            var cl = new List<ConditionResult>();

            //处理行数据
            foreach (var rowIndex in ValidRowIndex)
            {
                var result = new ConditionResult();
                //处理列
                foreach (var kcm in this.TitleList)
                {
                    string value = TempCache.GetCellDataBySheetPos(rowIndex, kcm.Value);
                    var tempKvp = new CustomKeyValuePair(kcm.Key, value);
                    // Condition key points sit on the title row at the table's top.
                    tempKvp.KeyPoint = GetCoordInSelf(TableLeftTopCornerRow, kcm.Value);
                    tempKvp.ValuePoint = GetCoordInSelf(rowIndex, kcm.Value);
                    result.Conditions.Add(tempKvp);
                }

                //结果数组
                foreach (var rcm in ResultRangeList)
                {
                    string value = TempCache.GetCellDataBySheetPos(rowIndex, rcm.Value);
                    var tempKvp = new CustomKeyValuePair(rcm.Key, value);
                    tempKvp.ValuePoint = GetCoordInSelf(rowIndex, rcm.Value);
                    result.Results.Add(tempKvp);
                }

                result.RowIndex = rowIndex;
                cl.Add(result);
            }

            return cl;
        }

        protected virtual void FindTitlesAndValidRows()
        {
            var tableColumnIndex = TableLeftTopCornerColumn;
            var tableRowIndex = TableLeftTopCornerRow;
            #region 查找行和对应列集合

            // Ranges named with the ResultData prefix also count here when choosing the table's
            // size.
            var innerRects = (from o in TempCache.InnerRanges
                              where (o.Key.StartsWith((ConditionRangeNamePrefix.SingleColumnConditionValue).ToString()) ||
                                      o.Key.StartsWith((ConditionRangeNamePrefix.MultipleColumnConditionValue).ToString()) ||
                                        o.Key.StartsWith((ConditionRangeNamePrefix.ResultData).ToString())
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
            #region 获取首行，首列范围
            if (innerRects.Any())
            {
                var innerRect = innerRects.OrderByDescending(o => o.Value.Width).ThenByDescending(o => o.Value.Height).First();
                width = innerRect.Value.Width;
                // Height is the range height minus one unless the row at table top + range height
                // - 1 has a non-empty cell in the first width columns.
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
            }
            else
            {
                return;
            }

            #endregion
            #region 获取列

            // Walks the title row across width columns in steps of ColumnGap. A cell matching any
            // table type, by "R:" prefix or case-insensitive equality, becomes a result column;
            // any other cell, empty or not, becomes a condition column.
            for (int i = 0; i < width; )
            {
                string title = TempCache.GetCellDataBySheetPos(tableRowIndex, tableColumnIndex);
                if (title != null && !string.IsNullOrEmpty(CurrentTableType) && CurrentTableTypes.ToList().Exists(s => s.StartsWith("R:") ? title.ToUpper().StartsWith("R:") : s.ToUpper() == title.ToUpper()))
                {
                    // Dictionary.Add throws when the upper-cased title is already a key, whether
                    // from an earlier column or from the constructor's dictionary.
                    this.ResultRangeList.Add(title.ToUpper(), tableColumnIndex);
                    // The cell directly right of a result column is checked too and added as a
                    // second result column when it matches a table type.
                    string title1 = TempCache.GetCellDataBySheetPos(tableRowIndex, tableColumnIndex + 1);
                    if (title1 != null && !string.IsNullOrEmpty(CurrentTableType) && CurrentTableTypes.ToList().Exists(s => s.StartsWith("R:") ? title1.ToUpper().StartsWith("R:") : s.ToUpper() == title1.ToUpper()))
                    {
                        this.ResultRangeList.Add(title1.ToUpper(), tableColumnIndex + 1);
                    }
                }
                else
                {
                    this.TitleList.Add(new KeyValuePair<string, int>(title, tableColumnIndex));
                }

                i = i + ColumnGap;
                tableColumnIndex = tableColumnIndex + ColumnGap;
            }
            #endregion
            #region 获取行和对应的列
            tableColumnIndex = TableLeftTopCornerColumn;
            tableRowIndex = tableRowIndex + 1;
            // rowCount starts at 1 for the title row, so height - 1 rows below it are listed.
            // Example: table top 4 and height 5 give rows 5 to 8.
            var rowCount = 1;
            while (rowCount < height)
            {
                ValidRowIndex.Add(tableRowIndex);
                rowCount++;
                tableRowIndex++;
            }

            #endregion
        }
    }
}

/*
 * Reads a table laid out down the sheet: the left column of each condition range holds title rows
 * followed by result rows, and each column to the right holds one set of values.
 * FindTitlesAndValidRows walks every matching range, collecting title rows, result rows and value
 * columns, and counts in SmallCount the ranges where titles lead into results. GetTableConditions
 * builds one ConditionResult per value column, splitting titles and result rows evenly between
 * groups and moving to the next group when the column index stops increasing.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.Const;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader
{
    public class YLogicTableReader : LogicTableReaderBase
    {
        /// <summary>
        /// Title text and row for the condition rows of every range, in range order.
        /// </summary>
        public List<KeyValuePair<string, int>> TitleList { get; set; }
        /// <summary>
        /// One entry per table type for each result row, keyed by cell text or type;
        /// GetTableConditions groups them by row.
        /// </summary>
        public List<KeyValuePair<string, int>> ValueList { get; set; }
        /// <summary>
        /// Value columns of every range in turn; each range restarts one ColumnGap right of the
        /// table's left edge.
        /// </summary>
        public List<int> ValidColumnIndex { get; set; }

        /// <summary>
        /// Number of ranges in which a title row was followed by a result row; used to split the
        /// lists into groups.
        /// </summary>
        public int SmallCount { get; set; }


        public YLogicTableReader(string tableType) : base(tableType)
        {
            this.TitleList = new List<KeyValuePair<string, int>>();
            this.ValueList = new List<KeyValuePair<string, int>>();
            this.ValidColumnIndex = new List<int>();
            SmallCount = 0;
        }

        private void FindTitlesAndValidRows()
        {
            var tableColumnIndex = TableLeftTopCornerColumn;
            int tableRowIndex = TableLeftTopCornerRow;

            #region 查找行和对应列集合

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
            var width = MaxColumnCount;
            var height = MaxRowCount;

            var currentTableType = CurrentTableTypes.ToList();
            this.SmallCount = 0;
            foreach (var o in innerRects)
            {
                width = o.Value.Width;
                height = o.Value.Height - 1;
                for (int i = o.Value.Left; i < width + o.Value.Left; i++)
                {
                    // Height is one less than the range height unless the range's own last row has
                    // a non-empty cell.
                    string tmp = TempCache.GetCellDataBySheetPos(o.Value.Top + o.Value.Height - 1, i);
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        height = height + 1;
                        break;
                    }
                }
                bool? isLastAreaTitle = null;//区分是行条件还是行的标题区域
                int valueRowIndex = 0;

                tableRowIndex = o.Value.Top;
                tableColumnIndex = o.Value.Left;
                for (int i = 0; i < height; i++)
                {
                    string title = TempCache.GetCellDataBySheetPos(tableRowIndex,
                                                                   tableColumnIndex);
                    // A row is a result row when its first cell matches a table type, by "R:"
                    // prefix or exact text, or is ">".
                    if (!string.IsNullOrEmpty(title) &&
                        (currentTableType.Exists(s => s.StartsWith("R:") ? title.ToUpper().StartsWith("R:") : s == title) ||
                        title.Equals(">")))
                    {
                        // Keyed by the cell text for "R:" types and by the type otherwise;
                        // GetTableConditions reads these entries from consecutive columns.
                        foreach (var dv in currentTableType)
                        {
                            if (dv.StartsWith("R:"))
                            {
                                ValueList.Add(new KeyValuePair<string, int>(title, tableRowIndex));
                            }
                            else
                            {
                                ValueList.Add(new KeyValuePair<string, int>(dv, tableRowIndex));
                            }
                        }

                        // SmallCount grows only when the previous row was a title row, so each
                        // range adds at most one; once a result row is seen, later non-result rows
                        // in the range are skipped.
                        if (isLastAreaTitle.HasValue && isLastAreaTitle.Value)
                        {
                            SmallCount++;
                        }
                        isLastAreaTitle = false;
                        tableRowIndex++;
                        continue;
                    }

                    if (!isLastAreaTitle.HasValue || isLastAreaTitle.Value)
                    {
                        isLastAreaTitle = true;
                        TitleList.Add(new KeyValuePair<string, int>(title, tableRowIndex));
                        valueRowIndex = tableRowIndex;
                    }
                    tableRowIndex++;
                }
                // Value columns restart at the table's left edge plus ColumnGap for every range
                // and are added only if a title row with a positive index was found. Example:
                // width 4 with ColumnGap 1 adds left + 1 to left + 3.
                tableColumnIndex = TableLeftTopCornerColumn + ColumnGap;
                if (valueRowIndex > 0)
                {
                    for (int i = ColumnGap; i < width; i += ColumnGap)
                    {
                        ValidColumnIndex.Add(tableColumnIndex);
                        tableColumnIndex = tableColumnIndex + ColumnGap;
                    }

                }
            }

            #endregion
        }

        public override List<ConditionResult> GetTableConditions()
        {
            FindTitlesAndValidRows();

            if (this.TitleList.Count < 1)
            {
                return null;
            }

            var cl = new List<ConditionResult>();
            //获取y条件对应的行
            var groups = this.ValueList.GroupBy(o => o.Value);
            int count = 1;
            var smallCount = System.Math.Max(this.SmallCount, 1);//没有结果行时整张表为一组
            for (int i = 0; i < this.ValidColumnIndex.Count; i++)
            {
                #region 读取数据

                var result = new ConditionResult();
                // Integer division splits TitleList evenly across groups. Example: 6 titles and
                // smallCount 2 give indexes 0 to 2 for group 1 and 3 to 5 for group 2.
                var scindex = (count - 1) * this.TitleList.Count / smallCount;
                var ecindex = count * this.TitleList.Count / smallCount;
                for (int j = scindex; j < ecindex; j++)
                {
                    var cValue = TempCache.GetCellDataBySheetPos(this.TitleList[j].Value, this.ValidColumnIndex[i]);
                    var tempKvP = new CustomKeyValuePair(this.TitleList[j].Key, cValue);
                    tempKvP.KeyPoint = GetCoordInSelf(this.TitleList[j].Value, TableLeftTopCornerColumn);
                    tempKvP.ValuePoint = GetCoordInSelf(this.TitleList[j].Value, this.ValidColumnIndex[i]);
                    result.Conditions.Add(tempKvP);
                }
                var gs = groups.ToList();
                // Result row groups are split the same way, in the order their rows first appear
                // in ValueList.
                var gscindex = (count - 1) * gs.Count() / smallCount;
                var gsecindex = count * gs.Count() / smallCount;
                for (int j = gscindex; j < gsecindex; j++)
                {
                    var groupKey = gs[j].Key;
                    var ls = gs[j].ToList();
                    for (int k = 0; k < ls.Count(); k++)
                    {
                        // Entry k of a result row is read k columns right of the value column,
                        // with its key point k columns right of the table's left edge.
                        var cValue = TempCache.GetCellDataBySheetPos(ls[k].Value, this.ValidColumnIndex[i] + k);
                        var tempKvP = new CustomKeyValuePair(ls[k].Key, cValue);
                        tempKvP.RowIndex = count;
                        tempKvP.KeyPoint = GetCoordInSelf(ls[k].Value, TableLeftTopCornerColumn + k);
                        tempKvP.ValuePoint = GetCoordInSelf(ls[k].Value, this.ValidColumnIndex[i] + k);
                        result.Results.Add(tempKvP);
                    }
                }

                #endregion

                // The group advances when the next value column is not to the right of this one,
                // marking the next range's columns, or at the last column. Example: columns 2, 3,
                // 2, 3 fall into groups 1, 1, 2, 2.
                if ((i + 1 < this.ValidColumnIndex.Count && (this.ValidColumnIndex[i] >= this.ValidColumnIndex[i + 1]))
                     || i == this.ValidColumnIndex.Count - 1)
                {
                    count++;
                }

                cl.Add(result);
            }
            return cl;
        }

    }
}

/*
 * Finds the titles and value rows of a routing table like the X reader does, but sizes the table
 * from the widest named logic range lying below and to the right of its corner, filling the
 * inherited TitleList and ValidRowIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.Core.ExcelUtils;
using Jalnovik.EDS.ExcelAddIn.Core.Const;


namespace Jalnovik.EDS.ExcelAddIn.Business.Base.LogicTable.Reader
{
    public class RoutingLogicTableReader : XLogicTableReader
    {
        public RoutingLogicTableReader(String tableType, Dictionary<string, int> additonalResult)
            : base(tableType, additonalResult)
        { }

        protected override void FindTitlesAndValidRows()
        {
            int column = TableLeftTopCornerColumn;
            int row = TableLeftTopCornerRow;


            // Candidate ranges start at or after the corner and end within MaxRowCount rows of it;
            // Rectangle.Bottom is Top plus Height.
            List<KeyValuePair<string, System.Drawing.Rectangle>> pairs = TempCache.InnerRanges.Where(o => (o.Key.StartsWith(ConditionRangeNamePrefix.XLogic.ToString()) ||
                o.Key.StartsWith(ConditionRangeNamePrefix.YLogic.ToString()) ||
                o.Key.StartsWith(ConditionRangeNamePrefix.CrossLogic.ToString()) ||
                o.Key.StartsWith(ConditionRangeNamePrefix.MergedXLogic.ToString()) ||
                o.Key.StartsWith(ConditionRangeNamePrefix.Routing.ToString())) && o.Value.Top >= row && o.Value.Left >= column
                    && (o.Value.Bottom - 1 <= MaxRowCount + row - 1)).ToList();
            int tableCResultMaxCol = MaxColumnCount, tableCResultRowCount = MaxRowCount;
            // With no candidate range, the method returns without recording titles or rows.
            if (pairs.Any())
            {
                // The widest range wins, with ties broken by the tallest; its width limits the
                // columns read.
                KeyValuePair<string, System.Drawing.Rectangle> pair = pairs.OrderByDescending(o => o.Value.Width).ThenByDescending(o => o.Value.Height).First();
                tableCResultMaxCol = pair.Value.Width;
                // The height minus one is the row count, raised by one when the row at corner plus
                // height minus one has text in any column; height 5 at corner row 10 checks row
                // 14.
                tableCResultRowCount = pair.Value.Height - 1;
                for (int j = column; j < tableCResultMaxCol + column; j++)
                {
                    if (!string.IsNullOrEmpty(TempCache.GetCellDataBySheetPos(row +pair.Value.Height - 1, j)))
                    {
                        tableCResultRowCount += 1;
                        break;
                    }
                }
            }
            else
            {
                //没有值范围
                return;
            }

            for (int j = 0; j < tableCResultMaxCol; )
            {

                //如果名称类型，则退出
                string title = TempCache.GetCellDataBySheetPos(row, column);
                // Titles stop at the first cell naming one of CurrentTableTypes, compared ignoring
                // case; empty titles are still kept.
                if (title != null && !string.IsNullOrEmpty(CurrentTableType) && CurrentTableTypes.ToList().Exists(s => s.ToUpper() == title.ToUpper()))
                {
                    break;
                }

                TitleList.Add(new KeyValuePair<string, int>(title, column));

                // ColumnGap must be positive for this loop to end.
                j += ColumnGap;
                column += ColumnGap;

            }
            //找到有效行的信息
            column = TableLeftTopCornerColumn;
            // Checks count minus one rows, starting one below the corner; a row is valid when its
            // first column or any result column has text.
            for (int i = 1; i < tableCResultRowCount; )
            {
                if (!string.IsNullOrEmpty(TempCache.GetCellDataBySheetPos(++row, column)) ||
                    ResultRangeList.Any(rl => !string.IsNullOrEmpty(TempCache.GetCellDataBySheetPos(row, rl.Value))))
                {
                    ValidRowIndex.Add(row);
                }
                i++;
            }
        }
    }
}

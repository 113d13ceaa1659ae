namespace Jalnovik.EDS.ExcelAddIn.Commons.View
{
    /// <summary>
    /// A cell (row, column; -1 means the whole row or column) or a range between two cells, shown to the user.
    /// </summary>
    public class ViewRange
    {
        public ViewRange(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public ViewRange(ViewRange start, ViewRange end)
        {
            Start = start;
            End = end;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public ViewRange Start { get; private set; }

        public ViewRange End { get; private set; }
    }
}

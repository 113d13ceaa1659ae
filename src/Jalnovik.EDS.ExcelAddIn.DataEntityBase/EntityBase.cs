using System;
using System.Collections.Generic;
using System.Drawing;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// One entity read from a configured Excel range (a block of sheet rows).
    /// Readers create it with Activator.CreateInstance and fill it by column name.
    /// </summary>
    [Serializable]
    public class EntityBase
    {
        public EntityBase()
        {
            Data = new Dictionary<string, string>();
        }

        /// <summary>
        /// Sheet rows of the entity block: X = first row, Y = last row.
        /// </summary>
        public Point RowRange { get; set; }

        /// <summary>
        /// Sheet row where the entity starts.
        /// </summary>
        public int RowIndex
        {
            get { return RowRange.X; }
        }

        /// <summary>
        /// Column name -> cell text, for the columns that are not entity members.
        /// </summary>
        public Dictionary<string, string> Data { get; set; }
    }
}

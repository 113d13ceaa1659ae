using System;

namespace Jalnovik.EDS.ExcelAddIn.DataEntityBase
{
    /// <summary>
    /// A parameter row (input or internal parameter table).
    /// The Type and Default columns stay in Data.
    /// </summary>
    [Serializable]
    public class ParameterEntity : EntityBase
    {
        public int ID { get; set; }

        public string PropertyName { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// Value range text of the parameter.
        /// </summary>
        public string ValueList { get; set; }

        public string Flag { get; set; }

        public bool AllowReCalculate { get; set; }
    }
}

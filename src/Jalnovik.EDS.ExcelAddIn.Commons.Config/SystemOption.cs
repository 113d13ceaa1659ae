namespace Jalnovik.EDS.ExcelAddIn.Commons.Config
{
    /// <summary>
    /// Option switches of the add-in; the host sets them from its configuration.
    /// </summary>
    public static class SystemOption
    {
        static SystemOption()
        {
            MaxDoWhileCount = 10000;
        }

        /// <summary>
        /// When no row of a table matches, use the first row's result (generated as the Else branch).
        /// </summary>
        public static bool ForceSelectOneResult { get; set; }

        /// <summary>
        /// Find the parameters of a configured expression with the expression tokenizer;
        /// otherwise they are taken from its @name references.
        /// </summary>
        public static bool CheckExpTypeAndFormat { get; set; }

        /// <summary>
        /// Most passes a generated Do While loop may make before it raises a runtime error.
        /// </summary>
        public static int MaxDoWhileCount { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.AddIn;
using Jalnovik.EDS.ExcelAddIn.Commons.Data;

namespace Jalnovik.EDS.ExcelAddIn.Commons.ViewException
{
    /// <summary>
    /// Errors in the user's input that the add-in shows as a list of cells.
    /// </summary>
    public class InputErrorsException : Exception
    {
        public InputErrorsException(InformationType type, List<ErrorInformation> errors)
            : base(string.Join(Environment.NewLine, errors.Select(e => e.Message)))
        {
            Type = type;
            Errors = errors;
        }

        public InformationType Type { get; private set; }

        public List<ErrorInformation> Errors { get; private set; }
    }
}

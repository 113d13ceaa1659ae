/*
 * Renders a VB Dim statement for one variable. For an array variable it clears the type's IsArray
 * flag while building "Dim name As Type() ", then sets the flag to true, and it ignores
 * InitialValue. Other variables get "Dim name As Type " or, with a non-empty InitialValue, "Dim
 * name As Type = value".
 */
using Jalnovik.EDS.ExcelAddIn.Commons;
using System;
using System.Text;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class VBLocalVariablaDeclare : VBStatement
    {
        public VBVariable Data  { get; set; }
        public string InitialValue { get; set; }

        public override string GenCode()
        {
            StringBuilder sb = new StringBuilder();
            if (this.Data is VBArrayVariable)
            {
                this.Data.Type.IsArray = false;
                sb.AppendFormat("Dim {0} As {1}() ", Data.Name, Data.Type.GetTypeString());

                this.Data.Type.IsArray = true;
            }
            else if (string.IsNullOrEmpty(InitialValue))
            {
                sb.AppendFormat("Dim {0} As {1} ", Data.Name , Data.Type.GetTypeString());
            }
            else
            {
                sb.AppendFormat("Dim {0} As {1} = {2}", Data.Name, Data.Type.GetTypeString(),InitialValue);
            }

            return sb.ToString();
        }
    }
}

/*
 * Writes parameter-list statements for a BOM's input, internal and system variables into one VB
 * function. Each group goes to its own list on a fresh VBBom. Input variables that share a name
 * with a system variable are left out of the input list, so those names are written only as system
 * variables. A group whose list is null is skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Core.Const;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{


    /// <summary>
    /// generate input and internal variablelist
    /// </summary>
    public class BomBaseAllParamListGenerator
    {
        /// <summary>
        /// The lists are stored as given, not copied, and any of them may be null.
        /// </summary>
        public BomBaseAllParamListGenerator(List<VBVariable> input, List<VBVariable> internalParas, List<VBVariable> syspara)
        {

            InputVariables = input;
            InternalVariables = internalParas;
            SystemVariables = syspara;
        }

        private List<VBVariable> InputVariables { get; set; }
        private List<VBVariable> InternalVariables { get; set; }
        private List<VBVariable> SystemVariables { get; set; }

        public void Compile(VBFunction ownerFun)
        {
            //Bom input variables
            VBBom bom = new VBBom();
            if (InputVariables != null)
            {
                OutputParamListGenerator inputWri = new OutputParamListGenerator(null, bom.InputParaList, bom.ParamFlags);
                // Names are compared after ToUpper, so an input "partnumber" is dropped when the
                // system list holds "PARTNUMBER". When SystemVariables is null, every input
                // variable is kept.
                List<VBVariable> removeSysLists = InputVariables.Where(p => SystemVariables == null || SystemVariables.Where(k => k.Name.ToUpper() == p.Name.ToUpper()).Count() == 0).ToList();
                inputWri.UsingVariableList = removeSysLists;
                inputWri.AddFunctionStatement(ownerFun, false);

            }
            //Bom internal variables
            if (InternalVariables != null)
            {
                OutputParamListGenerator internalWri = new OutputParamListGenerator(null, bom.InternalParaList, bom.ParamFlags);
                internalWri.UsingVariableList = InternalVariables;
                internalWri.AddFunctionStatement(ownerFun, false);
            }

            //Bom system variables
            if (SystemVariables != null)
            {
                // The system list gets null flags, while the input and internal writers share
                // bom.ParamFlags.
                OutputParamListGenerator sysWri = new OutputParamListGenerator(null, bom.SystemParaList, null);
                sysWri.UsingVariableList = SystemVariables;
                sysWri.AddFunctionStatement(ownerFun, false);
            }
        }
    }
}

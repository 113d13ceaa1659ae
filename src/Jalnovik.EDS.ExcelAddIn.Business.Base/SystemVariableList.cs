/*
 * Provides the fixed set of eight system variables: CURNBENT, RUNTYPE, PARTNUMBER, MATSUFFIX,
 * CURRENTDOOR, PN, CURFlOOR and CURFlOORID. Each one gets a class property, an in-range function
 * and the annotation "System property :[NAME]". The list is built on the first call and cached in
 * a static field. Every later caller receives that same instance, so a change made to it by one
 * caller is seen by all. GetPartNumber and GetMatSuffix instead return new bare variables with no
 * property or annotation.
 */
using System.Collections.Generic;
using Jalnovik.EDS.ExcelAddIn.Core;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VariablesType;
using Jalnovik.EDS.ExcelAddIn.Core.VbComplier.VBModel;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class SystemVariableList
    {
        /// <summary>
        /// This stays null until the first GetSystemVariableList call fills it.
        /// </summary>
        private static List<VBVariable> list;
        public static List<VBVariable> GetSystemVariableList()
        {
            if (list != null)
            {
                return list;
            }

            list = new List<VBVariable>();
            VBVariable currentNbentVar = new VBVariable("CURNBENT", new StringDataType());
            currentNbentVar.ClassProperty = new VBProperty(currentNbentVar);
            currentNbentVar.CreateNameInRangeFunction();
            currentNbentVar.AnnotationForProperty = new VBStatementAnnotation("System property :[CURNBENT]");
            list.Add(currentNbentVar);

            // RUNTYPE and CURFlOORID are nullable numbers, while the other six are strings.
            VBVariable runTypeVar = new VBVariable("RUNTYPE", new NullableNumberDataType());
            runTypeVar.ClassProperty = new VBProperty(runTypeVar);
            runTypeVar.CreateNameInRangeFunction();
            runTypeVar.AnnotationForProperty = new VBStatementAnnotation("System property :[RUNTYPE]");
            list.Add(runTypeVar);

            VBVariable partnumberVar = new VBVariable("PARTNUMBER", new StringDataType());
            partnumberVar.ClassProperty = new VBProperty(partnumberVar);
            partnumberVar.CreateNameInRangeFunction();
            partnumberVar.AnnotationForProperty = new VBStatementAnnotation("System property :[PARTNUMBER]");
            list.Add(partnumberVar);

            VBVariable MatSuffixVar = new VBVariable("MATSUFFIX", new StringDataType());
            MatSuffixVar.ClassProperty = new VBProperty(MatSuffixVar);
            MatSuffixVar.CreateNameInRangeFunction();
            MatSuffixVar.AnnotationForProperty = new VBStatementAnnotation("System property :[MATSUFFIX]");
            list.Add(MatSuffixVar);

            VBVariable currentDoorVar = new VBVariable("CURRENTDOOR", new StringDataType());
            currentDoorVar.ClassProperty = new VBProperty(currentDoorVar);
            currentDoorVar.CreateNameInRangeFunction();
            currentDoorVar.AnnotationForProperty = new VBStatementAnnotation("System property :[CURRENTDOOR]");
            list.Add(currentDoorVar);

            VBVariable pNVar = new VBVariable("PN", new StringDataType());
            pNVar.ClassProperty = new VBProperty(pNVar);
            pNVar.CreateNameInRangeFunction();
            pNVar.AnnotationForProperty = new VBStatementAnnotation("System property :[PN]");
            list.Add(pNVar);

            // The name is kept as written, with a lowercase l. Callers such as
            // BomBaseAllParamListGenerator compare names after ToUpper, so an input named
            // "CURFLOOR" still matches it.
            VBVariable currentFloorVar = new VBVariable("CURFlOOR", new StringDataType());
            currentFloorVar.ClassProperty = new VBProperty(currentFloorVar);
            currentFloorVar.CreateNameInRangeFunction();
            currentFloorVar.AnnotationForProperty = new VBStatementAnnotation("System property :[CURFlOOR]");
            list.Add(currentFloorVar);

            VBVariable currentFlOORIDVar = new VBVariable("CURFlOORID", new NullableNumberDataType());
            currentFlOORIDVar.ClassProperty = new VBProperty(currentFlOORIDVar);
            currentFlOORIDVar.CreateNameInRangeFunction();
            currentFlOORIDVar.AnnotationForProperty = new VBStatementAnnotation("System property :[CURFlOORID]");
            list.Add(currentFlOORIDVar);
            return list;
        }

        /// <summary>
        /// Each call returns a new variable, not the cached PARTNUMBER entry. Its name "PartNumber"
        /// equals that entry's only under case-insensitive comparison.
        /// </summary>
        public static VBVariable GetPartNumber()
        {
            VBVariable partnumberVar = new VBVariable("PartNumber", new StringDataType());
            return partnumberVar;
        }

        public static VBVariable GetMatSuffix()
        {
            VBVariable MatSuffixVar = new VBVariable("MatSuffix", new StringDataType());
            return MatSuffixVar;
        }
    }
}

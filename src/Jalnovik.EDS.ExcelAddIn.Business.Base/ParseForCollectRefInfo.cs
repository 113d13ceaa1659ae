/*
 * Picks one drawing type id from a saved and a computed property id, treating -1 and null alike as
 * unset, and throws a localized configuration error when neither is set or when both are set to
 * different values.
 */
using System;
using System.Text;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class ParseForCollectRefInfo
    {
        public static int? ParseDrawingTypeId(int? savePropId, int? computePropId)
        {
            bool isSavePropIdUnset;
            bool isComputePropIdUnset;
            if (savePropId == -1)
                isSavePropIdUnset = true;
            else if (savePropId == null)
                isSavePropIdUnset = true;
            else
                isSavePropIdUnset = false;
            if (computePropId == -1)
                isComputePropIdUnset = true;
            else if (computePropId == null)
                isComputePropIdUnset = true;
            else
                isComputePropIdUnset = false;

            if (isSavePropIdUnset && isComputePropIdUnset)
            {
                throw new Exception(LanguageHelper.GetString("CollectRefInfo_ConfigurationForReferenceQueryDataColumns"));
            }
            else
            {
                // Both ids being set is accepted only when they match; for example (5, 5) passes,
                // while (5, 7) throws.
                if (!isSavePropIdUnset && !isComputePropIdUnset && savePropId != computePropId)
                {
                    throw new Exception(LanguageHelper.GetString("CollectRefInfo_ConfigurationForReferenceQueryDataColumns"));
                }
            }

            // The save id wins when it is set; otherwise the compute id is returned, so (-1, 4)
            // gives 4.
            if (isSavePropIdUnset == false)
            {
                if (!savePropId.Equals(null))
                {
                    return savePropId;
                }
            }
            else
            {
                return computePropId;
            }
            return null;

        }
    }
}

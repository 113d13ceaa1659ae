using System;
using System.Text;
using Velririx.EDS.ExcelAddIn.LanguagePackage;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class ParseForCollectRefInfo
    {
        public static int? ParseDrawingTypeId(int? savePropId, int? computePropId)
        {
            bool IsSavePropIdS;
            bool IsCommntUIDS;
            if (savePropId == -1)
                IsSavePropIdS = true;
            else if (savePropId == null)
                IsSavePropIdS = true;
            else
                IsSavePropIdS = false;
            if (computePropId == -1)
                IsCommntUIDS = true;
            else if (computePropId == null)
                IsCommntUIDS = true;
            else
                IsCommntUIDS = false;

            if (IsSavePropIdS && IsCommntUIDS)
            {
                throw new Exception(LanguageHelper.GetString("CollectRefInfo_ConfigurationForReferenceQueryDataColumns"));
            }
            else
            {
                if (!IsSavePropIdS && !IsCommntUIDS && savePropId != computePropId)
                {
                    throw new Exception(LanguageHelper.GetString("CollectRefInfo_ConfigurationForReferenceQueryDataColumns"));
                }
            }

            if (IsSavePropIdS == false)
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

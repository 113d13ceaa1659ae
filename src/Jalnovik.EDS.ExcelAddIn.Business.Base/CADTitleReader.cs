/*
 * Reads CAD title entities through the base reader, then fills each entity's empty CadType from
 * the fourth underscore-separated segment of the configured range name.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Velririx.EDS.ExcelAddIn.LanguagePackage;
using Jalnovik.EDS.ExcelAddIn.Commons;
using Jalnovik.EDS.ExcelAddIn.DataEntityBase;
using Jalnovik.EGI.PlatformService.Contract.Dto;

namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class CADTitleReader:DataReaderBase<CADTitleInfo>
    {
        public CADTitleReader(EpdRangeInfoDto config)
            : base(config)
        {
                
        }

        /// <summary>
        /// Overrides the base read so that entities without a CadType get the type from the range
        /// name.
        /// </summary>
        public override List<CADTitleInfo> GetDataListWithFullRange()
        {
            var dataList = base.GetDataListWithFullRange();

            if (null!=dataList)
            {
                string cadType = null;
                // If the name has three or fewer segments, cadType stays null, and empty entries
                // are set to null.
                var configNameArray = Config.RangeFullInfo.Name.Split('_');
                if (configNameArray.Length > 3)
                {
                    cadType = configNameArray[3];
                }

                foreach (var data in dataList)
                {
                    // A CadType that already has a value is left unchanged.
                    if (string.IsNullOrEmpty(data.CadType))
                    {
                        data.CadType = cadType;
                    }
                }
            }
            return dataList;
        }
    }
}

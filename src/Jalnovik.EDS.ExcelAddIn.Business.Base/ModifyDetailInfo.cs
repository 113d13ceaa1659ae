/*
 * Describes one difference found between a data file and the database: the file type, the
 * component or part number with its material suffix, whether a part or a BOM/routing is affected,
 * and whether it was added, deleted or modified.
 */
namespace Jalnovik.EDS.ExcelAddIn.Business.Base
{
    public class ModifyDetailInfo
    {
        public int FileType { get; set; }

        public string ComponentNoOrPartNo { get; set; }

        public string MatSuffix { get; set; }

        public ModifyFlag Flag { get; set; }

        public InfoType ModifyInfoType { get; set; }

        /// <summary>
        /// BSBB_PartRoute partroute;BSBB_BomRoute bomroute
        /// </summary>
        public string CostType { get; set; }

        private bool _isDesignData;

        /// <summary>
        /// 数据文件是否为DesignData数据
        /// </summary>
        public bool IsDesignData
        {
            get
            {
                return _isDesignData;
            }
            set
            {
                _isDesignData = value;
            }
        }

        public enum InfoType
        {
            Part = 1,
            BomOrRouting = 2
        }


        /// <summary>
        /// Values start at zero with Delete, so a Flag that was never assigned reads as Delete.
        /// </summary>
        public enum ModifyFlag
        {
            /// <summary>
            /// 从文件中删除了Routing或者boom,注意Routing或者Bom都有可能是空的.
            /// </summary>
            Delete = 0,
            /// <summary>
            /// 从文件中插入了
            /// </summary>
            Add = 1,
            /// <summary>
            /// 文件中有,数据库中也存在,可能修改了内容.
            /// </summary>
            Modify = 2
        }
    }
}

using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.RunItemBase
{
    /// <summary>
    /// One BOM line, filled by the generated table functions (BomItem.PN=..., BomItem.AddItem(...), ...).
    /// </summary>
    public class CBomItem
    {
        public CBomItem()
        {
            this.IsStandard = true;
            this.Items = new Dictionary<string, string>();
            this.TempParams = new Dictionary<string, object>();
            this.TableParamListContainer = new Dictionary<string, Dictionary<string, string>>();
            this.UnstandardReasons = new List<UnstandardReason>();
        }

        public string PartNumber { get; set; }

        public string DrawingNumber { get; set; }

        public string PN { get; set; }

        public double? Qty { get; set; }

        public string TableType { get; set; }

        public double? ID { get; set; }

        public int DELETEID { get; set; }

        public string Code { get; set; }

        public string ReferencePartNumber { get; set; }

        public string Remark { get; set; }

        public string BatchParaName { get; set; }

        public string LoopParaName { get; set; }

        public bool IsFixed { get; set; }

        public string Material { get; set; }

        public double? Weight { get; set; }

        public string Name { get; set; }

        public ElevatorDoorType DoorType { get; set; }

        public string CurrentFloor { get; set; }

        public int CurrentFloorId { get; set; }

        /// <summary>
        /// Working values of the row (BomItem.TempParams("k") = v).
        /// </summary>
        public Dictionary<string, object> TempParams { get; private set; }

        /// <summary>
        /// Named values of the line (AddItem/GetItem).
        /// </summary>
        public Dictionary<string, string> Items { get; private set; }

        /// <summary>
        /// Condition parameter values per table column (AddToTableParamListContainer).
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> TableParamListContainer { get; private set; }

        public bool IsStandard { get; private set; }

        /// <summary>
        /// Reasons given to SetStandard(false, ...).
        /// </summary>
        public List<UnstandardReason> UnstandardReasons { get; private set; }

        public void AddItem(string key, string value)
        {
            this.Items[key] = value;
        }

        public string GetItem(string key)
        {
            string value;
            return this.Items.TryGetValue(key, out value) ? value : null;
        }

        public void AddToTableParamListContainer(string columnName, string key, string value)
        {
            Dictionary<string, string> list;
            if (!this.TableParamListContainer.TryGetValue(columnName, out list))
            {
                list = new Dictionary<string, string>();
                this.TableParamListContainer.Add(columnName, list);
            }
            list[key] = value;
        }

        /// <summary>
        /// Marks the line non-standard (a false logic value) for the range, with the reason code and the log.
        /// </summary>
        public void SetStandard(bool isStandard, string rangeName, int reason, string log = null)
        {
            if (!isStandard)
            {
                this.IsStandard = false;
                this.UnstandardReasons.Add(new UnstandardReason(reason, log == null ? rangeName : rangeName + ":" + log));
            }
        }

        /// <summary>
        /// Part number from drawing number and PN; without a PN it succeeds only when one result is forced.
        /// </summary>
        public bool ComputePartNumber(bool forceSelectOneResult)
        {
            if (string.IsNullOrEmpty(this.PN))
            {
                return forceSelectOneResult;
            }
            this.PartNumber = this.DrawingNumber + this.PN;
            return true;
        }
    }
}

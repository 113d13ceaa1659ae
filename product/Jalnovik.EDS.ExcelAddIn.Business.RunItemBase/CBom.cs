/*
 * Holds a run item's computed BOM: its lines, string maps of items and parameters, and a standard
 * flag with its reasons. The constructor starts every collection empty and the BOM standard, and
 * SetStandard can only make it non-standard.
 */
using System.Collections.Generic;

namespace Jalnovik.EDS.ExcelAddIn.Business.RunItemBase
{
    /// <summary>
    /// The BOM a run item computes: its lines, parameter lists shown to the user and standard state.
    /// </summary>
    public class CBom
    {
        public CBom()
        {
            // Starts standard; only SetStandard(false, ...) changes this, and nothing sets it back
            // to true.
            this.IsStandard = true;
            this.BomItems = new List<CBomItem>();
            this.Items = new Dictionary<string, string>();
            this.InputParamList = new Dictionary<string, string>();
            this.InternalParamList = new Dictionary<string, string>();
            this.SystemParamList = new Dictionary<string, string>();
            this.ParamFlags = new Dictionary<string, string>();
            this.UnstandardReasons = new List<UnstandardReason>();
        }

        public List<CBomItem> BomItems { get; private set; }

        public Dictionary<string, string> Items { get; private set; }

        public Dictionary<string, string> InputParamList { get; private set; }

        public Dictionary<string, string> InternalParamList { get; private set; }

        public Dictionary<string, string> SystemParamList { get; private set; }

        public Dictionary<string, string> ParamFlags { get; private set; }

        public bool IsStandard { get; private set; }

        public List<UnstandardReason> UnstandardReasons { get; private set; }

        public CBomItem NewBomItem()
        {
            // The new line is not attached; it joins BomItems only through AddBomItem.
            return new CBomItem();
        }

        public void AddBomItem(CBomItem item)
        {
            this.BomItems.Add(item);
        }

        public void Clear()
        {
            // Empties only the lines; Items, the parameter lists and the non-standard state with
            // its reasons stay as they are.
            this.BomItems.Clear();
        }

        public void AddItem(string key, string value)
        {
            // Assigning through the indexer overwrites an existing key instead of throwing on a
            // duplicate.
            this.Items[key] = value;
        }

        public string GetItem(string key)
        {
            string value;
            // A missing key gives null rather than an exception.
            return this.Items.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Marks the BOM non-standard when the logic value is false, recording the reason and its detail.
        /// </summary>
        public void SetStandard(bool isStandard, int reason, string args = null)
        {
            if (!isStandard)
            {
                this.IsStandard = false;
                // Each false call appends a reason, so two false calls leave two entries.
                this.UnstandardReasons.Add(new UnstandardReason(reason, args));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalnovik.EDS.ExcelAddIn.Core.Data;
using Jalnovik.EDS.ExcelAddIn.FunctionLibrary;

namespace Jalnovik.EDS.ExcelAddIn.Business.RunItemBase
{
    /// <summary>
    /// Base class of the VB run item the library generates from a sheet (SheetRunItem : Inherits CRunItemBase).
    /// It holds the BOM being computed and the helpers the generated code calls.
    /// </summary>
    public class CRunItemBase
    {
        #region Return codes of the generated table functions
        public const int ONE_ROW_SELECTED = 0;
        public const int NONE_ROW_SELECTED = 1;
        public const int NONE_ROW_SELECTED_PN = 2;
        public const int NONE_ROW_SELECTED_QT = 3;
        public const int NA_ROW_SELECTED = 4;
        public const int USING_NOT_BE_ASSIGNMENTED_VAR = 5;
        public const int DRAWING_NOT_MATCH = 6;
        public const int PARTNO_NOT_MATCH = 7;
        public const int UNSTANDARD_PARTNO_NOMATCH = 8;
        #endregion

        #region Unstandard reasons
        public const int USE_UNSTANDARD_PARAMTER = 101;
        public const int UNSTANDARD_INPUTPARAM = 102;
        public const int UNSTANDARD_UNKNOWN = 103;
        #endregion

        #region Floor of a looped BOM item
        public const string ISBOTTOM = "BOTTOM";
        public const string ISTOP = "TOP";
        public const string ISMIDDLE = "MIDDLE";
        #endregion

        /// <summary>
        /// Text of a parameter that is not set ("_").
        /// </summary>
        public const string UnsetText = "_";

        public const string NAText = "NA";

        /// <summary>
        /// Separator of the elements of a 3-D parameter in its text.
        /// </summary>
        public const char ArraySeparator = ';';

        private bool readUnsetParameter;

        private bool suspendCheck;

        public CRunItemBase()
        {
            this.Bom = new CBom();
            this.TempBom = new CBom();
            this.InputparamDic = new Dictionary<string, string>();
            this.ParamOrders = new Dictionary<string, int>();
            this.DataDictionary = new Dictionary<string, List<IList<KeyValuePair<string, string>>>>();
            this.PartPropAssignDic = new Dictionary<string, string>();
            this.CADCommandsList = new List<CADCommands>();
        }

        /// <summary>
        /// Raised by OnParameterChangedHandler with the parameter name and its new text.
        /// </summary>
        public event Action<string, string> ParameterChanged;

        /// <summary>
        /// Raised by NotifyNotInRange with the parameter name and its value text.
        /// </summary>
        public event Action<string, string> ParameterNotInRange;

        public event EventHandler<FunctionErrorEventArgs> RuntimeError;

        public CBom Bom { get; set; }

        /// <summary>
        /// Lines of a looped or batched table before CopyTempBom moves them to Bom.
        /// </summary>
        public CBom TempBom { get; set; }

        public CBomItem BomItem { get; set; }

        public Dictionary<string, string> InputparamDic { get; set; }

        public Dictionary<string, int> ParamOrders { get; private set; }

        /// <summary>
        /// XY tables by table number: rows of condition/result pairs.
        /// </summary>
        public Dictionary<string, List<IList<KeyValuePair<string, string>>>> DataDictionary { get; private set; }

        public Dictionary<string, string> PartPropAssignDic { get; private set; }

        public List<CADCommands> CADCommandsList { get; private set; }

        public bool RelevanceModel { get; set; }

        public bool ExpandedDrawing { get; set; }

        public string ReferenceConfiguration { get; set; }

        public string EngineeringDrawingEx { get; set; }

        public string ModelName { get; set; }

        public bool ParaInRange { get; set; }

        /// <summary>
        /// Number of floors (elements) of the 3-D parameters.
        /// </summary>
        public int Loop3DNumber { get; set; }

        /// <summary>
        /// Length of the 3-D formula being computed (SetCurArrayLength).
        /// </summary>
        public int CurArrayLength { get; set; }

        public ElevatorDoorType Child_Is_FrontOrRear { get; set; }

        #region System parameters (SystemVariableList), set by whoever runs the item
        public string CURNBENT { get; set; }

        public double? RUNTYPE { get; set; }

        public string PARTNUMBER { get; set; }

        public string MATSUFFIX { get; set; }

        public string CURRENTDOOR { get; set; }

        public string PN { get; set; }

        public string CURFlOOR { get; set; }

        public double? CURFlOORID { get; set; }
        #endregion

        public virtual bool? IsBlock
        {
            get { return false; }
        }

        #region Overridden by the generated class
        public virtual void Initialize()
        {
        }

        public virtual void SetInputParameter(Dictionary<string, string> input)
        {
            // The caller's dictionary itself is kept, so IsNotInputParameter sees later changes
            // the caller makes to it.
            this.InputparamDic = input;
        }

        public virtual Dictionary<string, string> GetInputParams()
        {
            return this.InputparamDic;
        }

        public virtual void ComputeInternalParameter()
        {
        }

        /// <summary>
        /// True when the parameters meet one of the limitation rows.
        /// </summary>
        public virtual bool CheckLimitation()
        {
            return false;
        }

        public virtual void SetParaValueShow()
        {
        }

        /// <summary>
        /// Fills the BOM: the drawing of BomItem and the lines of the P-BOM tables.
        /// </summary>
        public virtual void ComputeBom()
        {
        }

        public virtual void SetCADInfo()
        {
        }

        public virtual void SetCADTitleInfo()
        {
        }

        /// <summary>
        /// Hidden parameters of the CAD output configuration page (key, value).
        /// </summary>
        public virtual List<KeyValuePair<string, object>> GetOutputCADPropertyList()
        {
            return new List<KeyValuePair<string, object>>();
        }

        public virtual List<DBPropertyInfo> GetOutputPropertyList()
        {
            return new List<DBPropertyInfo>();
        }
        #endregion

        #region Parameter state
        /// <summary>
        /// Called by every parameter getter: reading a parameter that is not set makes the BOM non-standard.
        /// </summary>
        public void CheckUnstandardPara(bool isSet, string name)
        {
            if (isSet)
            {
                return;
            }
            // The unset read is always recorded so SetValue and _ValueToString can see it. Only
            // the BOM marking is skipped while the check is suspended.
            this.readUnsetParameter = true;
            if (!this.suspendCheck)
            {
                this.Bom.SetStandard(false, USE_UNSTANDARD_PARAMTER, name);
            }
        }

        /// <summary>
        /// Assigns the value of a formula; the parameter counts as set unless the formula read a parameter that is not set.
        /// </summary>
        public void SetValue<T>(ref T field, ref bool isSet, Func<T> value, string name)
        {
            // The flag is cleared before the formula runs; otherwise an unset read from an earlier
            // formula would leave this parameter marked unset.
            this.readUnsetParameter = false;
            field = value();
            isSet = !this.readUnsetParameter;
        }

        /// <summary>
        /// SetValue for a formula whose value VB types otherwise, e.g. NA (Function() Nothing) or a whole number
        /// for a Number parameter: the value is converted to the parameter's type.
        /// </summary>
        public void SetValue<T>(ref T field, ref bool isSet, Func<object> value, string name)
        {
            this.readUnsetParameter = false;
            object result = value();
            // Convert.ChangeType cannot target Nullable<T>, so the value is converted to the
            // underlying type instead: a whole number 3 becomes 3.0 for a double? field. Nothing
            // gives default(T), which is null for the nullable and string types.
            field = result == null ? default(T) : (T)Convert.ChangeType(result, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            isSet = !this.readUnsetParameter;
        }

        public void AssigmentValue<T>(ref T target, T value)
        {
            target = value;
        }

        /// <summary>
        /// Assigns a BOM item member; an error in the expression makes the item non-standard.
        /// </summary>
        public void SetBomItemValue<T>(CBomItem item, ref T member, Func<T> value, string name)
        {
            try
            {
                // If the expression throws, the member keeps its previous value, and the item
                // records the message as unknown non-standard use.
                member = value();
            }
            catch (Exception e)
            {
                item.SetStandard(false, name, UNSTANDARD_UNKNOWN, e.Message);
            }
        }

        public void OnParameterChangedHandler(string name, string value)
        {
            if (this.ParameterChanged != null)
            {
                this.ParameterChanged(name, value);
            }
        }

        public void NotifyNotInRange(string name, string value)
        {
            if (this.ParameterNotInRange != null)
            {
                this.ParameterNotInRange(name, value);
            }
        }

        public void TriggerRuntimeErrorEvent(FunctionErrorEventArgs e)
        {
            if (this.RuntimeError != null)
            {
                this.RuntimeError(this, e);
            }
        }

        /// <summary>
        /// True when the parameter was not given in the input (so its formula may compute it).
        /// </summary>
        public bool IsNotInputParameter(string name)
        {
            return !this.InputparamDic.ContainsKey(name);
        }
        #endregion

        #region Comparison and 3-D helpers
        /// <summary>
        /// Compares two values: Nothing only equals Nothing, numbers by value, texts ignoring case.
        /// </summary>
        public static bool Equal(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == null && right == null;
            }
            // A Yes/No value equals only text that reads as the same Yes/No. Equal(true, "Yes") is
            // true, and Equal(false, "x") is false because "x" is neither.
            if (left is bool || right is bool)
            {
                bool l, r;
                return TryToBool(left, out l) && TryToBool(right, out r) && l == r;
            }
            double ld, rd;
            if (IsNumber(left) && IsNumber(right))
            {
                return Convert.ToDouble(left) == Convert.ToDouble(right);
            }
            // A number matches numeric text by value: Equal(3, "3.0") is true. Two texts are
            // compared as text, so Equal("3", "3.0") is false, while "abc" equals "ABC".
            if ((IsNumber(left) || IsNumber(right)) && TryToDouble(left, out ld) && TryToDouble(right, out rd))
            {
                return ld == rd;
            }
            return string.Equals(ValueToString(left), ValueToString(right), StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsContain(Array array, object value)
        {
            return array != null && array.Cast<object>().Any(o => Equal(o, value));
        }

        /// <summary>
        /// True when every element is in range; each element is checked so every one out of range is notified.
        /// </summary>
        public static bool IsInRange<T>(T[] array, Func<T, bool> isInRange)
        {
            bool inRange = true;
            foreach (T item in array)
            {
                // The loop runs over all elements rather than stopping at the first failure, so
                // every out-of-range element reaches the callback.
                if (!isInRange(item))
                {
                    inRange = false;
                }
            }
            return inRange;
        }

        /// <summary>
        /// Element at the index, Nothing when the array is missing or shorter.
        /// </summary>
        public static T GetArray<T>(T[] array, int index)
        {
            // A negative index also gives default(T) rather than throwing.
            return array != null && index >= 0 && index < array.Length ? array[index] : default(T);
        }

        public static bool IsAllNothing(object value)
        {
            Array array = value as Array;
            // An empty array has no non-Nothing element, so it counts as all Nothing.
            return array == null ? value == null : array.Cast<object>().All(o => o == null);
        }

        /// <summary>
        /// Checks a value against a stepped range "[low,high]/step": within the bounds and on a step from low.
        /// </summary>
        public static bool IsInRatRange(double? value, string range)
        {
            if (value == null)
            {
                return false;
            }
            // The range must hold two bounds and a step after '/'. Without them, the index or
            // Parse throws.
            string[] parts = range.Split('/');
            string[] bounds = parts[0].Trim('[', ']', ' ').Split(',');
            double low = double.Parse(bounds[0], CultureInfo.InvariantCulture);
            double high = double.Parse(bounds[1], CultureInfo.InvariantCulture);
            double step = double.Parse(parts[1], CultureInfo.InvariantCulture);
            if (value < low || value > high)
            {
                return false;
            }
            // For "[0,100]/5", 35 is 7 steps and passes, 37 is 7.4 steps and fails, and 105 fails
            // the bounds. The 1e-9 tolerance absorbs rounding, e.g. 0.3 with step 0.1 is
            // 2.9999999999999996 steps.
            double steps = (value.Value - low) / step;
            return Math.Abs(steps - Math.Round(steps)) < 1e-9;
        }

        /// <summary>
        /// Sets CurArrayLength to the longest 3-D parameter given, or Loop3DNumber when none is an array.
        /// </summary>
        public void SetCurArrayLength(params object[] parameters)
        {
            var lengths = parameters.OfType<Array>().Select(o => o.Length).ToList();
            // Only array arguments count. (double?[3], 5.0, string[2]) sets 3, and with no array
            // Loop3DNumber is used.
            this.CurArrayLength = lengths.Count > 0 ? lengths.Max() : this.Loop3DNumber;
        }

        public static string[] Fill3DParam(string value, int length)
        {
            return Enumerable.Repeat(value, length).ToArray();
        }

        public static double?[] Fill3DParam(double? value, int length)
        {
            return Enumerable.Repeat(value, length).ToArray();
        }

        public static bool?[] Fill3DParam(bool? value, int length)
        {
            return Enumerable.Repeat(value, length).ToArray();
        }

        /// <summary>
        /// Door side of a looped table from its loop parameter name.
        /// </summary>
        public static ElevatorDoorType IsFrontOrRear(string paramName)
        {
            // REAR is tested first, so a name containing both REAR and FRONT gives Rear.
            if (paramName.IndexOf("REAR", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ElevatorDoorType.Rear;
            }
            if (paramName.IndexOf("FRONT", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ElevatorDoorType.Front;
            }
            return ElevatorDoorType.None;
        }

        /// <summary>
        /// Ends a 3-D loop: lines of TempBom with the same part number become one line with the summed quantity.
        /// </summary>
        public void Settle3DLoop()
        {
            var settled = new List<CBomItem>();
            foreach (CBomItem item in this.TempBom.BomItems)
            {
                // Lines merge only when both are standard, and a null part number never merges.
                // For example, A×2, B×1, A×3 settle to A×5, B×1, keeping first-seen order. A null
                // Qty on either side makes the sum null.
                CBomItem same = settled.FirstOrDefault(o => o.PartNumber == item.PartNumber && o.IsStandard && item.IsStandard);
                if (same != null && item.PartNumber != null)
                {
                    same.Qty = same.Qty + item.Qty;
                }
                else
                {
                    settled.Add(item);
                }
            }
            this.TempBom.Clear();
            settled.ForEach(this.TempBom.AddBomItem);
        }

        /// <summary>
        /// Moves the lines of TempBom to Bom, their quantity multiplied by the batch count, and empties TempBom.
        /// </summary>
        public void CopyTempBom(double? batch)
        {
            foreach (CBomItem item in this.TempBom.BomItems)
            {
                // Lifted multiplication: Qty 2 with batch 3 gives 6, and a null batch makes every
                // moved Qty null.
                item.Qty = item.Qty * batch;
                this.Bom.AddBomItem(item);
            }
            this.TempBom.Clear();
        }

        /// <summary>
        /// Assigns parameters from the first row of XY table tableNo whose conditions hold.
        /// assignments is "A&lt;a,B&lt;b": parameter A gets the row's value of column a.
        /// A row condition holds when its key is not an assigned column and equals the parameter of that name.
        /// </summary>
        public void GetValuesFromGL(string tableNo, string assignments)
        {
            // "H<h, W<w" becomes {H: h, W: w}. Every entry needs a '<', and a parameter named
            // twice makes ToDictionary throw.
            var pairs = assignments.Split(',').Select(o => o.Split('<')).ToDictionary(o => o[0].Trim(), o => o[1].Trim());
            // Only columns that are not assigned act as conditions, and each such key must name a
            // property of this class, or GetProperty returns null. The first matching row wins.
            // When no row matches, nothing is assigned.
            IList<KeyValuePair<string, string>> row = this.DataDictionary[tableNo].FirstOrDefault(r => r
                .Where(c => !pairs.ContainsValue(c.Key))
                .All(c => Equal(this.GetType().GetProperty(c.Key).GetValue(this, null), c.Value)));
            if (row == null)
            {
                return;
            }
            foreach (var pair in pairs)
            {
                var property = this.GetType().GetProperty(pair.Key);
                string text = row.First(c => c.Key == pair.Value).Value;
                property.SetValue(this, FromString(text, property.PropertyType), null);
            }
        }
        #endregion

        #region Value to text
        public string GetParameterValueStr(object value)
        {
            return ValueToString(value);
        }

        /// <summary>
        /// Text of an expression; "_" when it reads a parameter that is not set (which then does not count as unstandard use).
        /// </summary>
        public string _ValueToString<T>(Func<T> value)
        {
            // The check stays suspended while an expression is only turned into text. The finally
            // block switches it back on even when the expression throws.
            this.suspendCheck = true;
            this.readUnsetParameter = false;
            try
            {
                T result = value();
                return this.readUnsetParameter ? UnsetText : ValueToString(result);
            }
            finally
            {
                this.suspendCheck = false;
            }
        }

        public static string _Value_ToString_1(string value)
        {
            return ValueToString(value);
        }

        public static string _Value_ToString_2(double? value)
        {
            return ValueToString(value);
        }

        public static string _Value_ToString_3(bool? value)
        {
            return ValueToString(value);
        }

        public static string _Value_ToString_4(EpdList value)
        {
            return ValueToString(value);
        }

        public static string _Value_ToArrayString_1(string[] value)
        {
            return ArrayToString(value);
        }

        public static string _Value_ToArrayString_2(double?[] value)
        {
            return ArrayToString(value);
        }

        public static string _Value_ToArrayString_3(bool?[] value)
        {
            return ArrayToString(value);
        }

        public static string _Value_ToArrayString_4(EpdList[] value)
        {
            return ArrayToString(value);
        }

        /// <summary>
        /// Nothing is "NA", Yes/No values "Yes"/"No", numbers in invariant culture.
        /// </summary>
        private static string ValueToString(object value)
        {
            if (value == null)
            {
                return NAText;
            }
            if (value is bool)
            {
                return (bool)value ? "Yes" : "No";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string ArrayToString<T>(T[] array)
        {
            // ArrayToString is the inverse of SplitArray for element texts: [1, Nothing, 3] gives
            // "1;NA;3".
            return array == null ? NAText : string.Join(ArraySeparator.ToString(), array.Select(o => ValueToString(o)));
        }
        #endregion

        #region Text to value (input parameters)
        public static string _Value_To_String(string text)
        {
            return (string)FromString(text, typeof(string));
        }

        public static double? _Value_To_Number(string text)
        {
            return (double?)FromString(text, typeof(double?));
        }

        public static bool? _Value_To_Bool(string text)
        {
            return (bool?)FromString(text, typeof(bool?));
        }

        public static EpdList _Value_To_List(string text)
        {
            return (EpdList)FromString(text, typeof(EpdList));
        }

        public static string[] _Value_To_StringArr(string text)
        {
            return SplitArray(text).Select(_Value_To_String).ToArray();
        }

        public static double?[] _Value_To_NumberArr(string text)
        {
            return SplitArray(text).Select(_Value_To_Number).ToArray();
        }

        public static bool?[] _Value_To_BoolArr(string text)
        {
            return SplitArray(text).Select(_Value_To_Bool).ToArray();
        }

        public static EpdList[] _Value_To_ListArr(string text)
        {
            return SplitArray(text).Select(_Value_To_List).ToArray();
        }

        /// <summary>
        /// Value of a parameter text: "NA", "_" and an empty text are Nothing.
        /// </summary>
        private static object FromString(string text, Type type)
        {
            // Any case of "NA", the unset text and an empty text all read as Nothing. Numbers
            // parse in invariant culture, so "1.5" is 1.5 on every machine, and text that is not a
            // number throws FormatException.
            if (string.IsNullOrEmpty(text) || text == UnsetText || text.Equals(NAText, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (type == typeof(double?))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool?))
            {
                bool value;
                if (!TryToBool(text, out value))
                {
                    throw new FormatException(text + " is not a Yes/No value.");
                }
                return value;
            }
            if (type == typeof(EpdList))
            {
                return EpdList.Parse(text);
            }
            return text;
        }

        private static string[] SplitArray(string text)
        {
            // An empty or unset text is an empty array, but "NA" is one Nothing element: "1;NA;3"
            // reads as [1, Nothing, 3].
            return string.IsNullOrEmpty(text) || text == UnsetText ? new string[0] : text.Split(ArraySeparator);
        }

        private static bool IsNumber(object value)
        {
            return value is double || value is int || value is float || value is decimal || value is long || value is short || value is byte;
        }

        private static bool TryToDouble(object value, out double result)
        {
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        private static bool TryToBool(object value, out bool result)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            // result is true only for the three yes texts. The return is true for any of the six
            // recognised texts, so other text returns false with result false.
            result = text.Equals("Yes", StringComparison.OrdinalIgnoreCase) || text.Equals("True", StringComparison.OrdinalIgnoreCase) || text == "是";
            return result || text.Equals("No", StringComparison.OrdinalIgnoreCase) || text.Equals("False", StringComparison.OrdinalIgnoreCase) || text == "否";
        }
        #endregion
    }
}

namespace Jalnovik.EDS.ExcelAddIn.Business.RunItemBase
{
    /// <summary>
    /// Door side a looped (per floor) BOM item belongs to.
    /// </summary>
    public enum ElevatorDoorType
    {
        None,
        Front,
        Rear
    }
}

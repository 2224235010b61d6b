namespace AMP1_16_M.Class
{
    /// <summary>
    /// The mode a unit reports. UNIT_MODE_ERROR is never reported: it stands for no answer.
    /// </summary>
    public enum teUnitMode : byte
    {
        UNIT_MODE_OPERATE = 0,
        UNIT_MODE_BOOTLOAD = 1,
        UNIT_MODE_ERROR = 0xFF
    }
}

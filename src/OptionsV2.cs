namespace AMP1_16_M
{
    /// <summary>
    /// The program's options. Trim menu access is off unless granted.
    /// </summary>
    public class OptionsV2
    {
        public bool TrimMenuAccessAllowed { get; set; }
    }
}

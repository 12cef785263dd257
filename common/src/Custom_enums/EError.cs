namespace common.Custom_enums
{
    /// <summary>
    /// The error state handed to the licence check and written by name in the activation log.
    /// </summary>
    public enum EError
    {
        e_noError,
        e_error
    }
}

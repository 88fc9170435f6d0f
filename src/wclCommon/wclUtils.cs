namespace wclCommon
{
    /// <summary>
    /// Common helper routines. Files import it with "using static wclCommon.wclUtils"; the
    /// helpers in use today live in wclHelpers, so the class has no members yet.
    /// </summary>
    public static class wclUtils
    {
    }
}

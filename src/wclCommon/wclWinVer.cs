namespace wclCommon
{
    /// <summary>
    /// Windows versions the framework tells apart (see wclOsVersion.OsVersion). Ordered, so versions can be compared.
    /// </summary>
    public enum wclWinVer
    {
        verUnknown,
        verWinXP,
        verWinVista,
        verWin7,
        verWin8,
        verWin81,
        verWin10,
        verWin11
    }
}

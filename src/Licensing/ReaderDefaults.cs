/// <summary>
/// Holds the reader name, empty and null markers, flag constants, and a mutable shared enabled
/// switch.
/// </summary>
internal class ReaderDefaults
{
    public const string ReaderName = "Reader3ds";
    public const string EmptyValue = "";
    public const bool IsDebugMode = false;
    public const bool IsEnabledByDefault = true;
    public const string NoValue = null;

    public static bool IsEnabled = true;
    public static readonly int[] DefaultIndices = null;
}

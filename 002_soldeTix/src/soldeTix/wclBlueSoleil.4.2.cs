namespace soldeTix
{
    using wclCommon;

    internal static partial class wclBlueSoleil
    {
    }
}

namespace soldeTix
{
    using wclCommon;

    internal static partial class wclBlueSoleil
    {
    }      // END OF CLASS wclBlueSoleil

}    // END OF NAMESPACE soldeTix

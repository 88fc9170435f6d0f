namespace Ab.Common.Licensing
{
    // Base of the licence information classes; AbAdvancedLicenseInfo reads its own values from the source.
    public abstract class AbLicenseInfo
    {
        internal AbLicenseInfo()
        {
        }

        internal AbLicenseInfo(LicenseSource license)
        {
        }
    }
}

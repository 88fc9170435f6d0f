namespace Ab.Common.Licensing
{
    // Where a licence information object takes its values from.
    internal class LicenseSource
    {
    }

    internal class AdvancedLicenseData : LicenseSource
    {
        public bool IsStandAlone { get; set; }

        public bool IsProVersion { get; set; }

        public int EvaluationDuration { get; set; }
    }
}

/*
 * Carries license details and adds three read-only values, which are copied from the license
 * source only when it is advanced license data.
 */
namespace Ab.Common.Licensing
{
	public sealed class AbAdvancedLicenseInfo : AbLicenseInfo
	{
        public bool IsStandAlone { get; private set; }

        public bool IsProVersion { get; private set; }

        public int EvaluationDuration { get; private set; }

		#region Constructors

		internal AbAdvancedLicenseInfo() : base()
		{
		}

        internal AbAdvancedLicenseInfo(LicenseSource license)
            : base(license)
		{
            // Any other source type leaves both flags false and the duration zero.
            var advLicense = license as AdvancedLicenseData;
            if (advLicense != null)
            {
                IsStandAlone       = advLicense.IsStandAlone;
                IsProVersion       = advLicense.IsProVersion;
                EvaluationDuration = advLicense.EvaluationDuration;
            }
		}
		#endregion
	}
}

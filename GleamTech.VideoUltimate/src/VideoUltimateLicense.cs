using GleamTech.Configuration;
using GleamTech.Reflection;

internal class VideoUltimateLicense : LicenseBase
{
	public VideoUltimateLicense(string licenseKey, AssemblyInfo assemblyInfo)
		: base(licenseKey, assemblyInfo, false)
	{
	}

	protected override bool IsStandardLicense()
	{
		// Only Developer, Site and Professional count as standard. The OEM variants, Enterprise
		// and Distribution do not.
		switch ((LicenseType)Type)
		{
			case LicenseType.Developer:
			case LicenseType.Site:
			case LicenseType.Professional:
				return true;
			default:
				return false;
		}
	}

	protected override bool IsProfessionalOrDeveloper()
	{
		var type = (LicenseType)Type;

		return type == LicenseType.Developer || type == LicenseType.Professional;
	}

	/// <summary>
	/// Type is cast to these values, so the numbers must not change.
	/// </summary>
	internal enum LicenseType
	{
		Developer = 0,
		DeveloperOem = 1,
		Site = 2,
		SiteOem = 3,
		Professional = 4,
		Enterprise = 5,
		Distribution = 6
	}
}

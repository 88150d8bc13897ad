// Stand-in for the ArcGIS Pro SDK licensing API (ArcGIS.Core.Licensing). The host's licence
// manager is not here: no extension is available or checked out, and the level is the lowest.
namespace ArcGIS.Core.Licensing;

public enum LicenseCodes { ArcGISPro, Basic, Standard, Advanced, SpatialAnalyst, NetworkAnalyst, ThreeDAnalyst, GeostatisticalAnalyst, DataReviewer, ImageAnalyst, BusinessAnalyst, DataInteroperability, Publisher, Workflow, LocationReferencing, Standard3D, ArcGISPro3DAnalyst }

/// <summary>The product level; the callers compare Advanced as 300.</summary>
public enum LicenseLevels { Basic = 100, Standard = 200, Advanced = 300 }

public static class LicenseInformation
{
    public static LicenseLevels Level => LicenseLevels.Basic;
    public static uint GetAvailabilityCount(LicenseCodes code) => 0;
    public static bool IsCheckedOut(LicenseCodes code) => false;
    public static bool IsAvailable(LicenseCodes code) => false;
}

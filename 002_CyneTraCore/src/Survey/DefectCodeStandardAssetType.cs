namespace CyneTra.Core.Survey;

/// <summary>What a defect code standard is for: pipes or manholes, or the water or sewer network as a whole.</summary>
public enum DefectCodeStandardAssetType { Pipe, Manhole, Water, Sewer }

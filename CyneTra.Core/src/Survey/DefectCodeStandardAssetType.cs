namespace CyneTra.Core.Survey;

/// <summary>What a defect code standard is for: pipes or manholes. The asset service names manholes (asset type 0) Water and pipes Sewer.</summary>
public enum DefectCodeStandardAssetType { Pipe, Manhole, Water = Manhole, Sewer = Pipe }

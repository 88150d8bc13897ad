namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, starting with WithinDistance at 0; SEARCHDISTANCE stands first
/// and WithinDistance further down so Mono prints WithinDistance.
/// </summary>
public enum CustomerSelectMethod
{
    SEARCHDISTANCE = WithinDistance,
    LateralLayer,
    PipeIDField,
    ASSOCIATEDPIPEIDFIELD = PipeIDField,
    AssetID = PipeIDField,
    Attribute = 5,
    Buffer = WithinDistance,
    ByDistance = 7,
    ByLateral = 8,
    ByPipeIDField = 9,
    UsePipeAttributeRelationship = 19,
    CONNECTEDTOLATERAL = LateralLayer,
    ConnectedByPipeIDField = PipeIDField,
    ConnectedToValve = LateralLayer,
    Lateral = LateralLayer,
    LateralFeatures = 14,
    PipeAttributes = 15,
    PrivateLateral = LateralLayer,
    WithinDistance = 0,
    SearchDistance = SEARCHDISTANCE,
    UseLateralSpatialRelationship = 18,
    UseXYTolerance = 20
}

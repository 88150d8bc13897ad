namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, starting with WithinDistance at 0.
/// </summary>
public enum CustomerSelectMethod
{
    WithinDistance,
    LateralLayer,
    PipeIDField,
    ASSOCIATEDPIPEIDFIELD = 3,
    AssetID = 4,
    Attribute = 5,
    Buffer = 6,
    ByDistance = 7,
    ByLateral = 8,
    ByPipeIDField = 9,
    CONNECTEDTOLATERAL = 10,
    ConnectedByPipeIDField = 11,
    ConnectedToValve = 12,
    Lateral = 13,
    LateralFeatures = 14,
    PipeAttributes = 15,
    PrivateLateral = 16,
    SEARCHDISTANCE = 17,
    SearchDistance = SEARCHDISTANCE,
    UseLateralSpatialRelationship = 18,
    UsePipeAttributeRelationship = 19,
    UseXYTolerance = 20
}

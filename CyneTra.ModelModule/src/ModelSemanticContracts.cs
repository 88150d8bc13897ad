using CyneTra.Core.Water;

namespace CyneTra.ModelModule;

/// <summary>
/// The semantic face of the model Attributes editors (frmTwinEditor for water, frmSWMMTwinEditor
/// for sewer) that the add-in's interaction adapter reads and drives.
/// </summary>
public interface IModelAttributesSemantic
{
    bool IsNormalModelAttributesLaunch { get; }
    string ModelAttributesLaunchToken { get; }
    string ModelAttributesDomain { get; }
    ModelAttributesSemanticState ReadModelAttributesSemanticState();
    Task SetModelAttributesTargetTypeAsync(string targetType);
    void CloseModelAttributesSemantic();
}

/// <summary>
/// The semantic face of the Simple Control parent editor (frmSimpleControl) that the add-in's
/// interaction adapter binds to once ModelModule.EditSimpleControl has initialised it.
/// </summary>
public interface ISimpleControlSemanticParent
{
    WaterModelInfo Model { get; }
    int AssetType { get; }
    string AssetId { get; }
    string LaunchToken { get; }
    Task ChildCompletion { get; }
    void SetOwnerAvailability(Func<bool> ownerIsAvailable);
    SimpleControlParentSemanticState ReadState();
    void SetValue(string id, string value);
    string ReserveChildOpen(string command);
    bool InvokeReservedChildOpen(string reservation, string command);
    void CancelChildOpen(string reservation);
    SimpleControlParentSemanticState InvokeCommand(string command, Func<string> authorizeApply = null);
}

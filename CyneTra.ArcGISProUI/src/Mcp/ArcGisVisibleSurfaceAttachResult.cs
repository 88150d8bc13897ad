/*
 * Carries the outcome of attaching to a visible dialog: the interaction id, the form typed as
 * TForm, the recognized surface description and any validation messages. All are read-only once
 * constructed.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.ArcGISProUI.VisibleSurfaces;
using CyneTra.Editor;
using CyneTra.ModelModule;
using CyneTra.ModelModule.SWMM;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisVisibleSurfaceAttachResult<TForm>
    where TForm : System.Windows.Forms.Form
{
    public ArcGisVisibleSurfaceAttachResult(
        string interactionId,
        TForm form,
        HostVisibleSurfaceInfo surface,
        IReadOnlyList<HostInteractionValidationMessage> validationMessages)
    {
        // Stores the arguments as given, with no null checks.
        InteractionId = interactionId;
        Form = form;
        Surface = surface;
        ValidationMessages = validationMessages;
    }

    public string InteractionId { get; }
    public TForm Form { get; }
    public HostVisibleSurfaceInfo Surface { get; }
    public IReadOnlyList<HostInteractionValidationMessage> ValidationMessages { get; }
}
